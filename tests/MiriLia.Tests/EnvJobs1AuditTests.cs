using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>Audit of the environment program's jobs §1.1–§1.9 and §1.23: the faults found and mended.</summary>
public class EnvJobs1AuditTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);

    /// <summary>§1.9: the sources summary's Lxx columns (LivelliSingoli[Percentili]) count LN by hand.</summary>
    [Fact]
    public void Sources_summary_percentiles_are_the_levels_exceeded_N_percent_of_the_time()
    {
        Analisi.LoadModules();
        double[] campioni = [50, 70, 60];
        var serie = new TimeHistory
        {
            Period = 1000,
            Timestamps = campioni.Select((_, i) => T0.AddSeconds(i + 1)).ToArray(),
            Values = campioni.Select(l => new[] { l }).ToArray()
        };
        var parametro = new RiassuntoParametro { Id = "doc/LAEQ", Name = "LAEQ" };
        var sorgente = new Sorgente { Id = "A", Name = "A", Intervalli = [new IntervalloDateTime(T0, T0.AddSeconds(3))] };

        var riga = RiassuntoElement.Calcola(sorgente, [(parametro, "LAEQ", serie)], [10, 50, 90]);

        // 50, 60, 70 dB: 70 is exceeded 1/3 of the time, 60 half of it (the median), 50 always.
        var percentili = (IDictionary<int, double>)riga.Sorgente.LivelliSingoli[parametro.Id][LivelliSorgente.Percentili];
        Assert.Equal([70.0, 60.0, 50.0], percentili.Values);
    }
}
