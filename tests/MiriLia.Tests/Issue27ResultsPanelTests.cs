using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The environment program's results panel (issue 27): the kinds of measure its list and rows test, the series of a
/// band profile and of a running Leq read from their originals, the percentiles in key order.
/// </summary>
[Collection("TimeSerie.DatabaseFolder")]
public class Issue27ResultsPanelTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);

    [Theory]
    // NsDocument types a broadband measure Measure, a spectrum Octave / ThirdOctave.
    [InlineData(TreeViewItemType.Measure, true, false)]
    [InlineData(TreeViewItemType.ThirdOctave, false, true)]
    [InlineData(TreeViewItemType.Octave, false, true)]
    public void The_first_commits_masks_see_the_kinds_the_measures_are_typed(TreeViewItemType tipo, bool inLista, bool righeAbilitate)
    {
        // TabProjectRisultatiVM.GetMisureBase: the measures listed as associable.
        bool lista = (tipo & TreeViewItemType.Misura) > 0 || (tipo & TreeViewItemType.MisuraDerivata) > 0 || (tipo & TreeViewItemType.Meter) > 0
            || (tipo & TreeViewItemType.RunningLeq) > 0 || (tipo & TreeViewItemType.RunningLeqStored) > 0;
        // NsMisuraView.IsEnabled: the rows derived from an original of these kinds are enabled on their own.
        bool abilitate = (tipo & (TreeViewItemType.MISURASINGOLA | TreeViewItemType.MACROMISURAPADRE |
                                  TreeViewItemType.MACROMISURATEMPORALE | TreeViewItemType.DOSE)) > 0;

        Assert.Equal(inLista, lista);
        Assert.Equal(righeAbilitate, abilitate);
    }

    [Theory]
    // A band profile is that band of the original's spectra over time (125 Hz: 40…45 from 10:00:00).
    [InlineData(125.0, new[] { 40.0, 41, 42, 43, 44, 45 })]
    // A running Leq is the energy mean of the LAeq from the start to each instant.
    [InlineData(null, new[] { 50, 57.4036, 56.0206, 64.4716, 63.5064, 63.0856 })]
    public void Derived_rows_read_their_series_from_the_stored_original(double? banda, double[] attesi)
    {
        TimeSerie.DatabaseFolder = Path.Combine(Path.GetTempPath(), "MiriLiaTests", Guid.NewGuid().ToString());
        var laeq = new MeasureDoc { Id = "doc/LAeq", parameter = "LAeq", period = 1000 };
        var terzi = new OctaveMeasureDoc { Id = "doc/LZeq13", parameter = "LZeq13", period = 1000, bands = [100, 125, 160], Third = true };
        double[] livelli = [50, 60, 50, 70, 40, 60];
        using (var session = TimeSerie.OpenSession())
        {
            for (int i = 0; i < livelli.Length; i++)
            {
                session.TimeSeriesFor(laeq.Id, laeq.parameter).Append(T0.AddSeconds(i), [livelli[i]]);
                session.TimeSeriesFor(terzi.Id, terzi.parameter).Append(T0.AddSeconds(i), [30.0 + i, 40.0 + i, 50.0 + i]);
            }
            session.SaveChanges();
        }

        var th = TimeSerie.GetTimeHistoryDerivata(banda == null ? laeq : terzi, "M", banda);

        Assert.Equal(T0, th.Timestamps[0]);
        Assert.Equal(attesi, th.Values.Select(v => Math.Round(Assert.Single(v), 4)));
    }

    [Fact]
    public void Percentiles_come_in_ascending_level_whatever_order_they_are_asked_in()
    {
        Analisi.LoadModules();
        double[] livelli = [40.2, 40.7, 41.3, 41.6, 42.5];
        var th = new TimeHistory
        {
            Period = 1000,
            Timestamps = livelli.Select((_, i) => T0.AddSeconds(i + 1)).ToArray(),
            Values = livelli.Select(l => new[] { l }).ToArray()
        };
        var s = new Sorgente { Name = "S", Intervalli = [new IntervalloDateTime(T0, th.Timestamps[^1])] };
        var pars = new StatisticParameters { ClassRange = 1m, TimeHistories = [th], Percentili = [90, 10, 50] };
        var pc = Analisi.AnalisiStatistiche.ProbabilitàCumulativa(Analisi.AnalisiStatistiche.DistribuzioneProbabilità(pars, s, "doc"), s, "doc");

        var p = Analisi.AnalisiStatistiche.CalcoloPercentili(pars, pc, s, "doc");

        // PercentiliLevelToString shows a SortedDictionary (L10, L50, L90); the table's edit sets a level again.
        var percentili = Assert.IsType<SortedDictionary<int, double>>(p.Percentili);
        Assert.Equal([10, 50, 90], percentili.Keys);
        Assert.Equal([42.5, 41.3, 40.2], percentili.Values);
    }
}
