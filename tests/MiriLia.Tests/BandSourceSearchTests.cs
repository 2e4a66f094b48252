using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>The automatic source search on a spectrum by band thresholds (ConfRicercaSorgentiAutoVM), through Analisi.AnalisiSorgenti.</summary>
public class BandSourceSearchTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);

    [Fact]
    public void Band_threshold_reads_the_watched_band_among_the_series_bands()
    {
        Analisi.LoadModules();
        // Bands 100, 200, 400 Hz: 100 Hz always at 80 dB, 400 Hz at 40 dB, 200 Hz rising to 70 dB.
        double[] banda200 = [50, 50, 50, 60, 70, 70, 60, 50, 50, 50];
        var spettro = new TimeHistory
        {
            Name = "Spettro",
            Period = 1000,
            Timestamps = banda200.Select((_, i) => T0.AddSeconds(i + 1)).ToArray(),
            Values = banda200.Select(l => new[] { 80, l, 40 }).ToArray()
        };
        var pars = new SourceParameters
        {
            SorgenteName = "S",
            MisuraPrincipaleCaricata = spettro,
            FiltroTime = [new IntervalloDateTime(T0, T0.AddSeconds(10))],
            BandsParameters = new BandsParameters
            {
                Bands = [100, 200, 400],
                SoglieSuBanda = [new BandSourceSelector { Value = 200, Soglie = new Intervallo<double> { Start = 65, End = 55 } }]
            }
        };

        var s = Analisi.AnalisiSorgenti.GetSources("misure/1", pars);

        // The 200 Hz column opens one period before its first sample ≥ 65 dB (T0+5 s) and stays open
        // while ≥ 55 dB (to T0+7 s); the 100 Hz column, always above, is not read.
        var intervallo = Assert.Single(s.Intervalli);
        Assert.Equal((T0.AddSeconds(4), T0.AddSeconds(7)), (intervallo.Start, intervallo.End));
    }
}
