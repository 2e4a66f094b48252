using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>Members written from thin callers, checked against what the callers expect.</summary>
[Collection("TimeSerie.DatabaseFolder")]
public class GuessesReviewTests
{
    [Fact]
    public void A_40_dB_tone_at_1_kHz_is_40_phon_by_the_2023_table()
    {
        // ISO 226:2023 at 1 kHz (αf 0.3, Lu 0, Tf 2.4): (4·10^-10)^0 = 1 and 10^(0.3·2.4/10) = 10^0.072, so
        // Ln = 100/3 lg(10^(0.3·40/10) − 10^0.072 + 10^0.072) = 100/3 · 1.2 = 40 phon.
        Analisi.LoadModules();
        var t0 = new DateTime(2026, 1, 1, 10, 0, 0);
        TimeHistory Spettro() => new() { Timestamps = [t0], Values = [[0, 40]] };
        var tonali = Analisi.AnalisiTonali.RicercaTonali(new RicercaTonaliParameters(Spettro(), Spettro(), [100, 1000],
            TimeSpan.FromMinutes(10), 600, new Normativa { Iso = PhonLevelNormative.ISO2023_226 }, new Configurator().LpParameters2023,
            new Sorgente { Id = "S1" }, "D1", true));

        Assert.Equal(40, Assert.Single(tonali.TonaliSingole).Phon, 6);
    }

    [Fact]
    public void A_session_read_from_a_dl5_file_keeps_its_LAEQ_measure_as_an_equivalent_level()
    {
        // The instrument labels its single measure "LAEQ": the document's measure takes it as parameter.
        TimeSerie.DatabaseFolder = Path.Combine(Path.GetTempPath(), "MiriLiaTests", Guid.NewGuid().ToString());
        var dl5 = Assert.Single(new NoiseStudioConnection(null).LocalParsing("CloudData/ws-rumore/sess-001.dl5"));
        var document = TimeSerie.LoadDl5("progetto-1", dl5.name, dl5);

        Assert.True(document.Misure.Single(m => m.measureId == "LAEQ_A_1000").IsLeq);
    }
}
