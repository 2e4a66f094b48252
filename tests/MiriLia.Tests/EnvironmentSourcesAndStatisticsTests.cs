using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>The environment program's sources summaries and statistics plots.</summary>
public class EnvironmentSourcesAndStatisticsTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);

    /// <summary>Samples stamped at the end of each 1 s period, from T0 + 1 s.</summary>
    static TimeHistory Serie(params double[] campioni) => new()
    {
        Period = 1000,
        Timestamps = campioni.Select((_, i) => T0.AddSeconds(i + 1)).ToArray(),
        Values = campioni.Select(l => new[] { l }).ToArray()
    };

    /// <summary>The sources summary's Lxx columns (LivelliSingoli[Percentili]) count LN by hand.</summary>
    [Fact]
    public void Sources_summary_percentiles_are_the_levels_exceeded_N_percent_of_the_time()
    {
        Analisi.LoadModules();
        var serie = Serie(50, 70, 60);
        var parametro = new RiassuntoParametro { Id = "doc/LAEQ", Name = "LAEQ" };
        var sorgente = new Sorgente { Id = "A", Name = "A", Intervalli = [new IntervalloDateTime(T0, T0.AddSeconds(3))] };

        var riga = RiassuntoElement.Calcola(sorgente, [(parametro, "LAEQ", serie)], [10, 50, 90]);

        // 50, 60, 70 dB: 70 is exceeded 1/3 of the time, 60 half of it (the median), 50 always.
        var percentili = (IDictionary<int, double>)riga.Sorgente.LivelliSingoli[parametro.Id][LivelliSorgente.Percentili];
        Assert.Equal([70.0, 60.0, 50.0], percentili.Values);
    }
    /// <summary>
    /// The statistics plot labels its y axis by the kind of the engine's result (ScottPlotStatistic.GetYLabel:
    /// DensitàDiProbabilità, PercentileDeiLivelli) and the cursors name a curve by the result's name with the kind's
    /// name (ProbabilityDensityFunction, CumulativeProbability) put short (TabProjectRisultatiVM.GetStatisticParameterName).
    /// </summary>
    [Fact]
    public void Statistics_plots_meet_the_kinds_the_engine_gives()
    {
        Analisi.LoadModules();
        var th = new TimeHistory { Period = 1000, Timestamps = [T0.AddSeconds(1), T0.AddSeconds(2)], Values = [[50], [60]] };
        var s = new Sorgente { Name = "S", Intervalli = [new IntervalloDateTime(T0, T0.AddSeconds(2))] };
        var pars = new StatisticParameters { ClassRange = 1m, TimeHistories = [th], Percentili = [50] };
        var analisi = CalcoloAnalisiStatistica.Livelli("A", pars, s, "doc");
        string Breve(string nome) => nome.Replace(StatisticType.ProbabilityDensityFunction.ToString(), "PD").Replace(StatisticType.CumulativeProbability.ToString(), "CP");

        Assert.Equal(StatisticType.DensitàDiProbabilità, analisi.Distribuzioni[0].Type);
        Assert.Equal(StatisticType.PercentileDeiLivelli, analisi.CalcoloPercentilii[0].Type);
        Assert.Equal(["S PD", "S CP"], new[] { Breve(analisi.Distribuzioni[0].Name), Breve(analisi.ProbabilitàCumulative[0].Name) });
    }
    /// <summary>The per-period summary's duration footers count a source's time once, not its whole row and its periods.</summary>
    [Fact]
    public void Per_period_summary_totals_count_each_second_once()
    {
        Analisi.LoadModules();
        var serie = Serie(60, 60, 70, 70, 40, 40, 40, 40, 40, 40, 40, 40, 50, 56);
        var parametro = new RiassuntoParametro { Id = "doc/LAEQ", Name = "LAEQ" };
        var sorgente = new Sorgente { Id = "A", Name = "A", Intervalli = [new IntervalloDateTime(T0, T0.AddSeconds(4)), new IntervalloDateTime(T0.AddSeconds(12), T0.AddSeconds(14))] };

        // The rows of SorgentiPerPeriodoVM: the source, then its 10 s periods.
        var righe = sorgente.GetSorgentiMultiPeriodo(10000, TimeUnit.Ms, false, null, null, "A")
            .Select(s => RiassuntoElement.Calcola(s, [(parametro, "LAEQ", serie)], null)).ToList();

        // On for 4 s + 2 s.
        Assert.Equal(3, righe.Count);
        Assert.Equal(TimeSpan.FromSeconds(6), RiassuntoElement.Durata(righe, true));
    }
    /// <summary>
    /// The distribution in time (ProfiloTemporale) of a source reads the source's samples slot by slot, the last
    /// slot whole and a last partial slot included.
    /// </summary>
    [Theory]
    // Source (T0+6 s, T0+12 s], 3 s slots: 60, 60, 70 | 70, 60, 70 → 60 dB 2/3, then 1/3.
    [InlineData(6, 3, new[] { 66.7, 33.3 })]
    // Source (T0, T0+12 s], 5 s slots: 40 ×5 | 40, 60, 60, 70, 70 | 60, 70 → 40 dB 1, 1/5, 0.
    [InlineData(0, 5, new[] { 100, 20.0, 0 })]
    public void Distribution_in_time_reads_the_samples_of_the_source(int inizio, int slot, double[] quotaPiùBassa)
    {
        Analisi.LoadModules();
        var th = Serie(40, 40, 40, 40, 40, 40, 60, 60, 70, 70, 60, 70);
        var s = new Sorgente { Id = "A", Name = "A", Intervalli = [new IntervalloDateTime(T0.AddSeconds(inizio), T0.AddSeconds(12))] };
        var pars = new StatisticParameters { ClassRange = 1m, TimeRange = TimeSpan.FromSeconds(slot), TimeHistories = [th] };

        var mappa = CalcoloAnalisiStatistica.ProfiloTemporale("P", pars, s, "LAEQ", "doc").DistribuzioniTemporali[0].TimeEntries.Item3;

        // The bottom row is the lowest level of the source's samples.
        Assert.Equal(quotaPiùBassa, Enumerable.Range(0, mappa.GetLength(1)).Select(c => Math.Round(mappa[mappa.GetLength(0) - 1, c], 1)));
    }
    /// <summary>
    /// A statistic the engine gives has no colour yet, so the statistics plot gives each curve its own
    /// (ScottPlotStatistic.SetColor and ScottPlotStatisticSpectral.DrawSeries draw an empty colour in the next one).
    /// </summary>
    [Fact]
    public void Statistics_come_without_a_colour_for_the_plot_to_choose()
    {
        Analisi.LoadModules();
        var th = new TimeHistory { Period = 1000, Timestamps = [T0.AddSeconds(1), T0.AddSeconds(2)], Values = [[50, 40], [60, 45]] };
        var s = new Sorgente { Name = "S", Intervalli = [new IntervalloDateTime(T0, T0.AddSeconds(2))] };

        var livelli = CalcoloAnalisiStatistica.Livelli("A", new StatisticParameters { ClassRange = 1m, TimeHistories = [th], Percentili = [50] }, s, "doc");
        var spettrale = CalcoloAnalisiStatistica.Spettrale("B", new StatisticParameters { ClassRange = 1m, Percentili = [10, 90] }, s, "doc", new OctaveMeasureDoc { bands = [500, 1000] }, th);

        Assert.All(new[] { livelli.Distribuzioni[0], livelli.ProbabilitàCumulative[0], spettrale.SpectralStatistics }.SelectMany(r => r.Color),
            c => Assert.True(c.IsEmpty));
    }
}
