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
}
