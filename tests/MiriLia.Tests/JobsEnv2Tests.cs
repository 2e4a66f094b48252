using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>Audit of the environment program's jobs §1.10–§1.22: what the engines give the screens.</summary>
public class JobsEnv2Tests
{
    static readonly DateTime Giorno = new(2026, 1, 1);
    static DateTime Ora(int h) => new(1, 1, 1, h, 0, 0);

    [Theory]
    // A source 30 min at 65 dB by day and 30 min at 55 dB by night, a confirmed 100 Hz tone in each slot, a standard
    // as the settings make it. Day: LC = LA 49.95 + Kt 3 − 3 (30 min) = 49.95; night: LC = LA 42.96 + Kt 3 + Kb 3.
    [InlineData("Diurno", 49.949, 3, 0)]
    [InlineData("Notturno", 48.959, 3, 3)]
    public void A_confirmed_tone_brings_Kt_and_at_night_Kb(string nomeFascia, double lc, double kt, double kb)
    {
        Analisi.LoadModules();
        var serie = new TimeHistory { Name = "LAeq", Period = 60000 };
        serie.Timestamps = Enumerable.Range(1, 30).Select(i => Giorno.AddHours(10).AddMinutes(i))
            .Concat(Enumerable.Range(1, 30).Select(i => Giorno.AddHours(23).AddMinutes(i))).ToArray();
        serie.Values = serie.Timestamps.Select(t => new[] { t.Hour == 10 ? 65.0 : 55.0 }).ToArray();
        var normativa = new Normativa
        {
            FasceOrarie = [new FasciaOraria { Name = "Diurno", Start = Ora(6), End = Ora(22) }, new FasciaOraria { Name = "Notturno", Start = Ora(22), End = Ora(6) }]
        };
        var toni = new[] { 10, 23 }.Select(h => new SingolaTonale { Band = 100, IntervalloAttivazione = new IntervalloDateTime(Giorno.AddHours(h).AddMinutes(5), Giorno.AddHours(h).AddMinutes(15)) }).ToList();
        toni.ForEach(t => t.Conferma(normativa.FasceOrarie));
        var s = new Sorgente
        {
            Name = "S",
            Intervalli = [new IntervalloDateTime(Giorno.AddHours(10), Giorno.AddHours(10.5)), new IntervalloDateTime(Giorno.AddHours(23), Giorno.AddHours(23.5))],
            Tonali = new ComponentiTonali { TonaliSingole = toni }
        };

        var r = Analisi.AnalisiSorgenti.CalcolaLivelloCorretto(CalcolaLivelloCorrettoParameters.PerFascia(
            s, new MeasureDoc { Id = "doc", parameter = "LAeq", period = 60000 }, normativa.FasceOrarie.Single(f => f.Name == nomeFascia), serie, normativa, [], true));

        Assert.Equal((kt, kb), (r.Kt, r.Kb));
        Assert.Equal(lc, r.LC, 2);
    }

    [Fact]
    public void The_spectrum_toolbar_gives_the_energy_and_arithmetic_mean_spectra()
    {
        // Bands 100 and 1000 Hz over three spectra (60/40, 70/40, 80/40 dB). Energy mean of the 100 Hz band:
        // 10·lg((10^6 + 10^7 + 10^8) / 3) = 75.68 dB; arithmetic mean 70 dB; the 1000 Hz band 40 dB in both.
        var t = Enumerable.Range(1, 3).Select(i => Giorno.AddSeconds(i)).ToArray();
        var spettri = SpettriMedi.GetSpettri([100, 1000], t, [[60, 40], [70, 40], [80, 40]], UnitàDiMisura.dB, []);

        Assert.Equal([75.682, 40], spettri[SpettriMediEnum.SpettroMedioLogaritmico].Select(s => Math.Round(s.Value, 3)));
        Assert.Equal([70.0, 40], spettri[SpettriMediEnum.SpettroMedioAritmetico].Select(s => s.Value));
    }
}
