using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The per-period summary of the sources: the rows of each period of a source
/// and the time history of a level along the periods.
/// </summary>
public class SourcesPerPeriodTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);

    [Fact]
    public void Levels_of_each_period_as_a_time_history()
    {
        Analisi.LoadModules();
        // 1-s samples stamped at T0+1 … T0+20 s; the source is on over T0…T0+4 s (60, 60, 70, 70) and T0+12…T0+14 s (50, 56).
        double[] campioni = [60, 60, 70, 70, 40, 40, 40, 40, 40, 40, 40, 40, 50, 56, 40, 40, 40, 40, 40, 40];
        var serie = new TimeHistory
        {
            Period = 1000,
            Timestamps = campioni.Select((_, i) => T0.AddSeconds(i + 1)).ToArray(),
            Values = campioni.Select(l => new[] { l }).ToArray()
        };
        var sorgente = new Sorgente { Id = "A", Name = "A", Intervalli = [new IntervalloDateTime(T0, T0.AddSeconds(4)), new IntervalloDateTime(T0.AddSeconds(12), T0.AddSeconds(14))] };
        var parametro = new RiassuntoParametro { Id = "misure/1", Name = "LAeq" };

        // 10-s periods: the whole source, then T0…T0+10 s and T0+10…T0+20 s.
        var righe = sorgente.GetSorgentiMultiPeriodo(10000, TimeUnit.Ms, false, null, null, "A")
            .Select(s => RiassuntoElement.Calcola(s, [(parametro, "LAeq", serie)], null)).ToList();

        Assert.Equal(3, righe.Count);
        // The second period keeps its bounds (10 s), though the source is on for 2 s of it.
        Assert.Equal((TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(2)), (righe[2].Sorgente.DurataPeriodo, righe[2].Sorgente.DurataAttivazioneNelPeriodo));
        // Leq of the periods: 10·lg((2·10^6 + 2·10^7) / 4) = 67.40 dB and 10·lg((10^5 + 10^5.6) / 2) = 53.96 dB, stamped at the periods' ends.
        var leq = RiassuntoElement.SerieDeiPeriodi(righe, "A", parametro.Id, LivelliSorgente.Laeq, 10000);
        Assert.Equal([T0.AddSeconds(10), T0.AddSeconds(20)], leq.Timestamps);
        Assert.Equal(67.4036, leq.Values[0][0], 4);
        Assert.Equal(53.9629, leq.Values[1][0], 4);
        Assert.Equal([70d, 56d], RiassuntoElement.SerieDeiPeriodi(righe, "A", parametro.Id, LivelliSorgente.MxAF, 10000).FirstValues);
        Assert.Equal([60d, 50d], RiassuntoElement.SerieDeiPeriodi(righe, "A", parametro.Id, LivelliSorgente.MnAF, 10000).FirstValues);
    }
}
