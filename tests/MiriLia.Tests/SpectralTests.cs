using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The tonal-component screen's series: the moving-minimum sonogram and the prominence filter
/// (SpettriMedi), and the search that Analisi.AnalisiTonali runs on them.
/// </summary>
public class SpectralTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);

    // Six 1-s samples stamped at T0+1 … T0+6 s, two bands.
    static TimeHistory Serie() => new()
    {
        Period = 1000,
        Timestamps = Enumerable.Range(1, 6).Select(i => T0.AddSeconds(i)).ToArray(),
        Values = [[50, 30], [40, 35], [45, 20], [60, 25], [55, 33], [42, 31]]
    };

    [Fact]
    public void Minimum_sonogram_over_consecutive_windows_skips_masked_samples()
    {
        // Windows (T0, T0+3] and (T0+3, T0+6]; the mask takes the 6th sample out, so the second
        // window's minimum is min(60, 55) = 55 and min(25, 33) = 25.
        var par = new SpettroDeiMinimiParam
        {
            Durata = TimeSpan.FromSeconds(3),
            Serie = Serie(),
            Intervalli = [new IntervalloDateTime(T0, T0.AddSeconds(6))],
        };

        var minimi = SpettriMedi.CalcolaSonogrammaDeiMinimi(par, [new IntervalloDateTime(T0.AddSeconds(5), T0.AddSeconds(6))]);

        Assert.Equal([T0.AddSeconds(3), T0.AddSeconds(6)], minimi.Timestamps);
        Assert.Equal([[40d, 20d], [55d, 25d]], minimi.Values);
        Assert.Equal(3000, minimi.Period);
    }

    [Fact]
    public void Minimum_sonogram_slides_to_every_whole_window()
    {
        // Windows of 3 s ending at T0+3 … T0+6: {1,2,3}, {2,3,4}, {3,4,5}, {4,5,6}.
        var par = new SpettroDeiMinimiParam
        {
            Durata = TimeSpan.FromSeconds(3),
            Serie = Serie(),
            Intervalli = [new IntervalloDateTime(T0, T0.AddSeconds(6))],
            UseAllTimeStamps = true
        };

        var minimi = SpettriMedi.CalcolaSonogrammaDeiMinimi(par, []);

        Assert.Equal(Enumerable.Range(3, 4).Select(i => T0.AddSeconds(i)), minimi.Timestamps);
        Assert.Equal([[40d, 20d], [40d, 20d], [45d, 20d], [42d, 25d]], minimi.Values);
    }

    [Fact]
    public void Prominent_band_of_the_minimum_sonogram_is_a_tone()
    {
        // 1000 Hz stands 10 dB over 800 Hz and 6 dB over 1250 Hz in the first spectrum (kept with
        // a 5 dB prominence), only 4 dB over 1250 Hz in the second (dropped); the edge bands are
        // never kept. The search then confirms the 1000 Hz tone of the first sample: with
        // αf = 0.3, Tf = 2.4, Lu = 0 in every band the 60-phon curve is 60 dB everywhere.
        var bands = new List<double> { 800, 1000, 1250 };
        var minimi = new TimeHistory
        {
            Timestamps = [T0.AddMinutes(10), T0.AddMinutes(20)],
            Values = [[50, 60, 54], [50, 60, 56]]
        };

        var filtrato = SpettriMedi.FiltraSonogramma(new FiltriSonogrammaParam { Bands = bands, Serie = minimi, ValoreSpicco = 5 });

        Assert.Equal([[0d, 60d, 0d], [0d, 0d, 0d]], filtrato.Values);
        Analisi.LoadModules();
        var lp = new LpParameters { Alfa_f = 0.3, Lu = 0, Tf = 2.4 };
        var tonali = Analisi.AnalisiTonali.RicercaTonali(new RicercaTonaliParameters(
            filtrato, minimi, bands, TimeSpan.FromMinutes(10), 1200, new Normativa { Iso = PhonLevelNormative.ISO2023_226 },
            bands.ToDictionary(b => b, b => lp), new Sorgente { Id = "S1" }, "D1", false));
        var tono = Assert.Single(tonali.TonaliSingole);
        Assert.Equal((1000d, 5, T0, T0.AddMinutes(10)), (tono.Band, tono.ValoreSpicco, tono.IntervalloAttivazione.Start, tono.IntervalloAttivazione.End));
    }

    [Fact]
    public void Weighted_globals_of_a_spectrum()
    {
        // 60 dB (Z) in the octaves 125 Hz … 2 kHz. IEC 61672-1 A: −16.1, −8.6, −3.2, 0, +1.2 dB;
        // C: −0.2, 0, 0, 0, −0.2 dB. Z = 60 + 10·lg 5 = 66.99; A = 10·lg(10^4.39 + 10^5.14 +
        // 10^5.68 + 10^6 + 10^6.12) = 64.71; C = 10·lg(2·10^5.98 + 3·10^6) = 66.91 dB.
        List<double> bands = [125, 250, 500, 1000, 2000];
        var globali = SpettriMedi.CalcolaGlobali([60, 60, 60, 60, 60], bands, Ponderazione.Standard(),
            new() { { "Z", true }, { "A", true }, { "C", true }, { "U", false } }, [], "Z", UnitàDiMisura.dB, ScalaGrafica.Lineare, true);

        Assert.Equal(["Z", "A", "C"], globali.Valori.Keys);
        Assert.Equal(66.99, globali.Z, 2);
        Assert.Equal(64.71, globali.Valori["A"], 2);
        Assert.Equal(66.91, globali.Valori["C"], 2);
    }
}
