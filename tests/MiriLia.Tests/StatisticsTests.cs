using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// Level distribution, cumulative probability and percentiles through Analisi.AnalisiStatistiche.
/// </summary>
public class StatisticsTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);

    static IStatisticsAnalysis Engine()
    {
        Analisi.LoadModules();
        return Analisi.AnalisiStatistiche;
    }

    /// <summary>Samples stamped at the end of each 1 s period, from T0 + 1 s.</summary>
    static TimeHistory Serie(params double[] livelli) => new()
    {
        Period = 1000,
        Timestamps = livelli.Select((_, i) => T0.AddSeconds(i + 1)).ToArray(),
        Values = livelli.Select(l => new[] { l }).ToArray()
    };

    static Sorgente Sorgente(TimeHistory th) => new()
    {
        Name = "S",
        Intervalli = [new IntervalloDateTime(T0, th.Timestamps[^1])]
    };

    [Fact]
    public void Distribution_cumulative_probability_and_percentiles_of_the_levels()
    {
        var engine = Engine();
        var th = Serie(40.2, 40.7, 41.3, 41.6, 42.5);
        var s = Sorgente(th);
        var pars = new StatisticParameters { ClassRange = 1m, TimeHistories = [th], Percentili = [90, 10, 50] };

        var dp = engine.DistribuzioneProbabilità(pars, s, "doc");
        // Classes of 1 dB from 40: 40.2 and 40.7 → 40, 41.3 and 41.6 → 41, 42.5 → 42, border 43;
        // as a share of the 5 samples: 40 %, 40 %, 20 %, 0 %.
        Assert.Equal(new Dictionary<decimal, double> { [40] = 40, [41] = 40, [42] = 20, [43] = 0 }, dp.Entries);

        var pc = engine.ProbabilitàCumulativa(dp, s, "doc");
        // Share of samples at or above each class: 5/5, 3/5, 1/5, 0/5.
        Assert.Equal(new Dictionary<decimal, double> { [40] = 100, [41] = 60, [42] = 20, [43] = 0 }, pc.Entries);

        var p = engine.CalcoloPercentili(pars, pc, s, "doc");
        // LN is the ascending sample of rank trunc((n + 1)(100 − N)/100) from 1: L50 → 3 → 41.3 (the median),
        // L90 → 0, before the first sample: the lowest, 40.2; L10 → trunc(5.4) = 5 → the top one, 42.5.
        // In ascending N whatever order they are asked in, as PercentiliLevelToString shows them (L10, L50, L90).
        Assert.Equal([10, 50, 90], p.Percentili.Keys);
        Assert.Equal([42.5, 41.3, 40.2], p.Percentili.Values);
    }

    [Fact]
    public void Heat_map_reads_consecutive_windows_without_skipping_samples()
    {
        var engine = Engine();
        var th = Serie(50, 50, 60, 60, 70, 70);
        var pars = new StatisticParameters { ClassRange = 1m, TimeHistories = [th], TimeRange = TimeSpan.FromSeconds(2) };

        var hm = engine.DistribuzioneProbabilitàTemporale(pars, Sorgente(th), "M", "doc");
        // 2 samples per 2 s column, rows 50..70 dB flipped (row = 70 − level): column 1 holds the
        // third and fourth samples (60, 60) and column 2 the fifth and sixth (70, 70), each 100 %.
        Assert.Equal(100, hm.TimeEntries.Item3[10, 1]);
        Assert.Equal(100, hm.TimeEntries.Item3[0, 2]);
    }

    [Fact]
    public void Classes_of_intervals_with_different_minima_line_up_when_the_width_does_not_divide_1_dB()
    {
        var engine = Engine();
        var th = Serie(40.5, 40.5, 41.5, 41.5);
        var s = new Sorgente { Name = "S", Intervalli = [new(T0, T0.AddSeconds(2)), new(T0.AddSeconds(2), T0.AddSeconds(4))] };
        var pars = new StatisticParameters { ClassRange = 0.3m, TimeHistories = [th] };

        var dp = engine.DistribuzioneProbabilità(pars, s, "doc");
        // Classes from 39.9 in 0.3 dB steps: 40.5 in 40.2, 41.5 in 41.4; the cumulative walk found no 41.0 and threw.
        var pc = engine.ProbabilitàCumulativa(dp, s, "doc");
        Assert.Equal(50, dp.Entries[40.2m]);
        Assert.Equal(50, pc.Entries[41.4m]);
    }

    [Fact]
    public void Heat_map_by_source_interval_reads_the_last_window_up_to_the_last_sample()
    {
        var th = Serie(50, 50, 60, 60, 70);
        var pars = new StatisticParameters { ClassRange = 1m, TimeHistories = [th], TimeRange = TimeSpan.FromSeconds(2) };
        var s = new Sorgente { Name = "S", Intervalli = [new(T0, T0.AddSeconds(6))] };

        var hm = new NsStatisticsAnalysis().DistribuzioneProbabilitàTemporale2(pars, s, "M", "doc");
        // The window from T0 + 4 s holds 60 and 70 though no sample stands at its end; it was left empty.
        Assert.Equal(100, Enumerable.Range(0, hm.TimeEntries.Item3.GetLength(0)).Sum(r => hm.TimeEntries.Item3[r, 2]));
    }
}
