using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>The spectral statistics that the statistics settings run (CalcoloAnalisiStatistica over Analisi.AnalisiStatistiche).</summary>
[Collection("TimeSerie.DatabaseFolder")]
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

    [Fact]
    public void Percentiles_of_each_band_in_each_period_of_the_stored_spectra()
    {
        Analisi.LoadModules();
        var t0 = new DateTime(2026, 1, 1, 10, 0, 0);
        // Four 1 s spectra of two bands, stamped at the end of each second.
        double[][] spettri = [[40, 60], [44, 61], [50, 70], [52, 75]];
        TimeSerie.DatabaseFolder = Path.Combine(Path.GetTempPath(), "MiriLiaTests", Guid.NewGuid().ToString());
        using (var session = TimeSerie.OpenSession())
        {
            for (int i = 0; i < spettri.Length; i++)
                session.TimeSeriesFor("doc", "Spettro").Append(t0.AddSeconds(i + 1), spettri[i]);
            session.SaveChanges();
        }
        var s = new Sorgente { Name = "S", Intervalli = [new IntervalloDateTime(t0, t0.AddSeconds(4))] };
        var pars = new StatisticParameters { ClassRange = 1m, Percentili = [10, 90], TimeRange = TimeSpan.FromSeconds(2) };
        var omd = new OctaveMeasureDoc { Id = "doc", name = "Spettro", period = 1000, bands = [500, 1000] };

        var periodi = CalcoloAnalisiStatistica.SpettraleNelTempo("A", pars, s, "doc", omd).SpectralStatistics.SpectralAnalysisPerPeriod;

        // Two periods of 2 s with n = 2 samples each: L10 is the sample at index trunc(3 × 90/100) = 2 → 1, the higher,
        // L90 the one at trunc(3 × 10/100) = 0, the lower; each period is stamped at its end.
        Assert.Equal([t0.AddSeconds(2), t0.AddSeconds(4)], periodi[0].Timestamps);
        Assert.Equal([[44.0, 61.0], [52.0, 75.0]], periodi[0].Values);
        Assert.Equal([[40.0, 60.0], [50.0, 70.0]], periodi[1].Values);
    }
}
