using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>The ISO 226 tables the colour map's tonal search hands to Analisi.AnalisiTonali.</summary>
public class ColorMapTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);

    [Theory]
    [InlineData(64.3, true)]
    [InlineData(64.5, false)]
    public void Minimum_spectrum_tone_at_1_kHz_with_the_2003_table(double livello100Hz, bool trovato)
    {
        // 1 kHz (αf 0.25, Lu 0, Tf 2.4): Bf = (0.4·10^(40/10−9))^0.25 − (0.4·10^(2.4/10−9))^0.25 + 0.005135,
        // Ln = 40 lg Bf + 94 = 40.021 phon. Its curve at 100 Hz (αf 0.367, Lu −8.1, Tf 26.5):
        // Af = 4.47e-3 (10^(0.025 Ln) − 1.15) + (0.4·10^((26.5−8.1)/10−9))^0.367, Lp = 10/0.367 lg Af + 8.1 + 94 = 64.39 dB:
        // the 1 kHz tone stands only when 100 Hz stays under it.
        Analisi.LoadModules();
        var bands = new List<double> { 100, 1000 };
        TimeHistory Spettro(double a, double b) => new() { Timestamps = [T0], Values = [[a, b]] };
        var tonali = Analisi.AnalisiTonali.RicercaTonali(new RicercaTonaliParameters(
            Spettro(0, 40), Spettro(livello100Hz, 40), bands, TimeSpan.FromMinutes(10), 600,
            new Normativa { Iso = PhonLevelNormative.ISO2003_226 }, new Configurator().LpParameters, new Sorgente { Id = "S1" }, "D1", true));

        Assert.Equal(trovato, tonali?.TonaliSingole.Count == 1);
        if (trovato)
            Assert.Equal(40.021, tonali.TonaliSingole[0].Phon, 3);
    }

    /// <summary>
    /// At 1 kHz the loudness level equals the sound pressure level. 1987 (αf 1, bf 0, Tf 4.2):
    /// 4.2 + 1·(40 − 4.2)/(1 + 0·(40 − 4.2)) = 40 phon. ISO 226:2023 (αf 0.3, Lu 0, Tf 2.4): (4·10^-10)^0 = 1
    /// and 10^(0.3·2.4/10) = 10^0.072, so Ln = 100/3 lg(10^(0.3·40/10) − 10^0.072 + 10^0.072) = 100/3 · 1.2 = 40 phon.
    /// </summary>
    [Theory]
    [InlineData(PhonLevelNormative.Lkeq_nmedia_1987_655)]
    [InlineData(PhonLevelNormative.ISO2023_226)]
    public void A_40_dB_tone_at_1_kHz_is_40_phon_by_the_settings_table(PhonLevelNormative iso)
    {
        Analisi.LoadModules();
        var configurator = new Configurator();
        TimeHistory Spettro(double a, double b) => new() { Timestamps = [T0], Values = [[a, b]] };
        var tonali = Analisi.AnalisiTonali.RicercaTonali(new RicercaTonaliParameters(Spettro(0, 40), Spettro(0, 40), [100, 1000],
            TimeSpan.FromMinutes(10), 600, new Normativa { Iso = iso },
            iso == PhonLevelNormative.ISO2023_226 ? configurator.LpParameters2023 : configurator.LpParameters1987,
            new Sorgente { Id = "S1" }, "D1", true));

        Assert.Equal(40, Assert.Single(tonali.TonaliSingole).Phon, 6);
    }
}
