using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// Tonal components through Analisi.AnalisiTonali: minimum-spectrum search with ISO 226:2023
/// equal-loudness curves, and the ISO 1996-2 survey search.
/// </summary>
public class TonalsTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);
    static readonly TimeSpan Durata = TimeSpan.FromMinutes(10);

    static IAnalysisTonals Engine()
    {
        Analisi.LoadModules();
        return Analisi.AnalisiTonali;
    }

    static TimeHistory Spettro(params double[][] righe) => new()
    {
        Timestamps = righe.Select((_, i) => T0 + i * Durata).ToArray(),
        Values = righe
    };

    [Theory]
    [InlineData(false, -10, 10)]
    [InlineData(true, 0, 20)]
    public void Minimum_spectrum_tone_under_its_equal_loudness_curve(bool avanti, int inizioMinuti, int fineMinuti)
    {
        // αf = 0.3, Tf = 2.4 dB, Lu = 0 (ISO 226:2023 at 1 kHz) in every band: the curve through
        // 60 dB is 60 phon, and its inverse gives 60 dB in every band. 59.7 dB at 1250 Hz stays
        // under it, so both samples confirm the 1000 Hz tone and make one run.
        var lp = new LpParameters { Alfa_f = 0.3, Lu = 0, Tf = 2.4 };
        var bands = new List<double> { 800, 1000, 1250 };
        var pars = new RicercaTonaliParameters(
            Spettro([0, 60, 0], [0, 60, 0]),
            Spettro([50, 60, 59.7], [50, 60, 50]),
            bands, Durata, 1200, new Normativa { Iso = PhonLevelNormative.ISO2023_226 },
            bands.ToDictionary(b => b, b => lp), new Sorgente { Id = "S1" }, "D1", avanti);

        var tonali = Engine().RicercaTonali(pars);

        var tono = Assert.Single(tonali.TonaliSingole);
        Assert.Equal(1000, tono.Band);
        Assert.Equal(60, tono.Phon, 6);
        Assert.Equal(T0.AddMinutes(inizioMinuti), tono.IntervalloAttivazione.Start);
        Assert.Equal(T0.AddMinutes(fineMinuti), tono.IntervalloAttivazione.End);
        Assert.Equal("D1", tonali.DocumentId);
    }

    [Fact]
    public void Survey_tones_stand_above_both_neighbours_per_band()
    {
        // 500 Hz is 10 dB above its neighbours at the 2nd and 3rd sample, 630 Hz at the 1st;
        // the high range (500–10000 Hz) asks for more than 5 dB.
        var pars = new RicercaTonaliSurveyParameters
        {
            spettro = Spettro([50, 50, 60, 50, 50], [50, 60, 50, 50, 50], [50, 60, 50, 50, 50]),
            bands = [400, 500, 630, 800, 1000],
            lowFrequency = new Intervallo<double> { Start = 25, End = 125 },
            mediumFrequency = new Intervallo<double> { Start = 160, End = 400 },
            highFrequency = new Intervallo<double> { Start = 500, End = 10000 },
            lowFrequencyThreshold = 15,
            mediumFrequencyThreshold = 8,
            highFrequencyThreshold = 5,
            documentId = "D1"
        };

        var tonali = Engine().RicercaTonaliSurvey(pars);

        Assert.Collection(tonali.TonaliSingole,
            t => Assert.Equal((500.0, T0 + Durata, T0 + 2 * Durata), (t.Band, t.IntervalloAttivazione.Start, t.IntervalloAttivazione.End)),
            t => Assert.Equal((630.0, T0, T0), (t.Band, t.IntervalloAttivazione.Start, t.IntervalloAttivazione.End)));
        Assert.All(tonali.TonaliSingole, t => Assert.Equal(5, t.ValoreSpicco));
    }
}
