using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>The spectral statistics that the statistics settings run (CalcoloAnalisiStatistica over Analisi.AnalisiStatistiche).</summary>
public class SpectralStatisticsTests
{
    [Fact]
    public void Percentiles_of_each_band_of_a_spectral_series()
    {
        Analisi.LoadModules();
        var t0 = new DateTime(2026, 1, 1, 10, 0, 0);
        double[][] spettri = [[40.2, 50], [40.7, 51], [41.3, 52], [41.6, 53], [42.5, 54]];
        var th = new TimeHistory
        {
            Period = 1000,
            Timestamps = spettri.Select((_, i) => t0.AddSeconds(i + 1)).ToArray(),
            Values = spettri
        };
        var s = new Sorgente { Name = "S", Intervalli = [new IntervalloDateTime(t0, th.Timestamps[^1])] };
        var pars = new StatisticParameters { ClassRange = 1m, Percentili = [10, 90] };

        var analisi = CalcoloAnalisiStatistica.Spettrale("A", pars, s, "doc", new OctaveMeasureDoc { bands = [500, 1000] }, th);

        // LN of the n = 5 samples of a band is the ascending sample at index trunc((n + 1)(100 − N)/100), at most n − 1:
        // L10 → trunc(5.4) = 5 → 4, the highest; L90 → trunc(0.6) = 0, the lowest.
        Assert.Equal([500.0, 1000.0], analisi.SpectralStatistics.Bande);
        Assert.Equal([42.5, 40.2], analisi.SpectralStatistics.SpectralEntries[0]);
        Assert.Equal([54.0, 50.0], analisi.SpectralStatistics.SpectralEntries[1]);
    }

    [Fact]
    public void Spectra_per_period_as_a_band_by_period_heat_map()
    {
        var t0 = new DateTime(2026, 1, 1, 10, 0, 0);
        // Two periods of a two-band spectrum (500 Hz, 1 kHz).
        var th = new TimeHistory { Timestamps = [t0, t0.AddHours(1)], Values = [[40, 50], [42, 55]], Period = 3600000 };
        var range = new Intervallo<double>();

        var matrici = th.RuotaIntensità(2, range);

        // Row 0 is the highest band, one column per period; the range spans the lowest and highest level.
        Assert.Equal(new double[,] { { 50, 55 }, { 40, 42 } }, Assert.Single(matrici));
        Assert.Equal((40.0, 55.0), (range.Start, range.End));
    }
}
