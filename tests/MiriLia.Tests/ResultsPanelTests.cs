using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The results panel's statistics: the probability of the levels between the two cursors of a distribution plot,
/// through Analisi.AnalisiStatistiche (as AnalisiCommands.DensitàProbabilità asks it).
/// </summary>
public class ResultsPanelTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);

    [Theory]
    // Distribution of 40.2, 40.7, 41.3, 41.6, 42.5 in 1 dB classes: 40 → 40 %, 41 → 40 %, 42 → 20 %, 43 → 0 %.
    // Between the cursors the classes inside [start, end] add up: [41, 42] → 40 + 20; cursors on one place enclose nothing.
    [InlineData(41, 42, 60)]
    [InlineData(41, 41, 0)]
    public void Probability_between_the_cursors_of_a_distribution(double inizio, double fine, double atteso)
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
        var dp = Analisi.AnalisiStatistiche.DistribuzioneProbabilità(new StatisticParameters { ClassRange = 1m, TimeHistories = [th] }, s, "doc");

        var p = Analisi.AnalisiStatistiche.DensitàProbabilità(dp, new Intervallo<double> { Start = inizio, End = fine });

        Assert.Equal(atteso, p, 9);
    }
}
