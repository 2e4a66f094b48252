using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The environment program's results panel: the kinds of measure its list and rows test, the series of a
/// band profile and of a running Leq (from the start or between the cursors) read from their originals; the
/// percentiles in key order are checked in StatisticsTests.
/// </summary>
[Collection("TimeSerie.DatabaseFolder")]
public class ResultsPanelSeriesTests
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
    [InlineData(125.0, null, new[] { 40.0, 41, 42, 43, 44, 45 })]
    // A running Leq is the energy mean of the LAeq from the start to each instant.
    [InlineData(null, null, new[] { 50, 57.4036, 56.0206, 64.4716, 63.5064, 63.0856 })]
    // The running Leq between the cursors (the row named TraCursoriName) starts at the first cursor (10:00:01, to 10:00:03):
    // 60, then 10·lg((10^6 + 10^5)/2) = 57.40, then 10·lg((10^6 + 10^5 + 10^7)/3) = 65.68.
    [InlineData(null, 1, new[] { 60, 57.4036, 65.682 })]
    public void Derived_rows_read_their_series_from_the_stored_original(double? banda, int? primoCursore, double[] attesi)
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
        var cursori = primoCursore is int c ? new IntervalloDateTime(T0.AddSeconds(c), T0.AddSeconds(c + 2)) : null;

        var th = TimeSerie.GetTimeHistoryDerivata(banda == null ? laeq : terzi, "M", banda, cursori);

        Assert.Equal(T0.AddSeconds(primoCursore ?? 0), th.Timestamps[0]);
        Assert.Equal(attesi, th.Values.Select(v => Math.Round(Assert.Single(v), 4)));
    }
}
