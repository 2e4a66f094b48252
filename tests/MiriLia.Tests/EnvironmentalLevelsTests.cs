using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.Tests;

/// <summary>
/// The environment program's corrected levels and settings: the environmental level of a source in each
/// time slot over its time inside the slot, the partial-time term in the day period alone, a confirmed tone's Kt and
/// (at night) Kb, an impulsive source's Ki; the classes and limits of an environmental standard kept in the settings.
/// </summary>
public class EnvironmentalLevelsTests
{
    static readonly DateTime Giorno = new(2026, 1, 1);
    static DateTime Ora(int h) => new(1, 1, 1, h, 0, 0);

    static Normativa GiornoENotte() => new()
    {
        FasceOrarie = [new FasciaOraria { Name = "Diurno", Start = Ora(6), End = Ora(22) }, new FasciaOraria { Name = "Notturno", Start = Ora(22), End = Ora(6) }]
    };

    [Theory]
    // A source 30 min at 65 dB by day and 30 min at 55 dB by night, a confirmed 100 Hz tone in each slot.
    // Day: LA = 65 + 10·lg(30 min / 16 h) = 49.95, LC = LA + Kt 3 − 3 (30 min of source). Night: LA = 55 + 10·lg(30 min / 8 h)
    // = 42.96, LC = LA + Kt 3 + Kb 3 (DM 16/3/1998: Kb at night alone), no partial-time term.
    [InlineData("Diurno", 49.949, 49.949, 3, 0)]
    [InlineData("Notturno", 42.959, 48.959, 3, 3)]
    public void Levels_of_a_source_running_in_two_time_slots(string nomeFascia, double la, double lc, double kt, double kb)
    {
        Analisi.LoadModules();
        var serie = new TimeHistory { Name = "LAeq", Period = 60000 };
        var giorno = Enumerable.Range(1, 30).Select(i => Giorno.AddHours(10).AddMinutes(i));
        var notte = Enumerable.Range(1, 30).Select(i => Giorno.AddHours(23).AddMinutes(i));
        serie.Timestamps = giorno.Concat(notte).ToArray();
        serie.Values = serie.Timestamps.Select(t => new[] { t.Hour == 10 ? 65.0 : 55.0 }).ToArray();
        var normativa = GiornoENotte();
        // A tone the search found and the histogram confirmed for the time band it starts in.
        var toni = new[] { 10, 23 }.Select(h => new SingolaTonale { Band = 100, IntervalloAttivazione = new IntervalloDateTime(Giorno.AddHours(h).AddMinutes(5), Giorno.AddHours(h).AddMinutes(15)) }).ToList();
        toni.ForEach(t => t.Conferma(normativa.FasceOrarie));
        var s = new Sorgente
        {
            Name = "S",
            Intervalli = [new IntervalloDateTime(Giorno.AddHours(10), Giorno.AddHours(10.5)), new IntervalloDateTime(Giorno.AddHours(23), Giorno.AddHours(23.5))],
            Tonali = new ComponentiTonali { TonaliSingole = toni }
        };
        var fascia = normativa.FasceOrarie.Single(f => f.Name == nomeFascia);

        var r = Analisi.AnalisiSorgenti.CalcolaLivelloCorretto(CalcolaLivelloCorrettoParameters.PerFascia(
            s, new MeasureDoc { Id = "doc", parameter = "LAeq", period = 60000 }, fascia, serie, normativa, [], true));

        Assert.Equal(la, r.LA, 2);
        Assert.Equal((kt, kb), (r.Kt, r.Kb));
        Assert.Equal(lc, r.LC, 2);
    }

    [Fact]
    public void A_standards_time_slots_keep_their_limit_for_each_class_in_the_settings()
    {
        var configurator = new Configurator();
        // The classes as the settings' editor adds them, each with its own id.
        var classi = new List<ClasseTerritoriale> { new() { Id = Guid.NewGuid().ToString(), Name = "Classe III" }, new() { Id = Guid.NewGuid().ToString(), Name = "Classe IV" } };
        configurator.MainSettings2.Normative.Add(new Normativa
        {
            Name = "DPCM 14/11/1997",
            ClassiTerritoriali = classi,
            FasceOrarie = [new FasciaOraria { Name = "Diurno", Start = Ora(6), End = Ora(22), LimitiDiLegge = classi.Select((c, i) => new LimiteDiLegge { ClassId = c.Id, Classe = c, Value = 60 + 5 * i }).ToList() }]
        });

        // As Configurator.Save writes the settings and the next start reads them.
        var riletta = JsonConvert.DeserializeObject<Configurator>(JsonConvert.SerializeObject(configurator, Formatting.Indented)).MainSettings2.Normative.Single(n => n.Name == "DPCM 14/11/1997");

        var quarta = riletta.ClassiTerritoriali.Single(c => c.Name == "Classe IV");
        Assert.Equal(65, riletta.FasceOrarie.Single().LimitiDiLegge.Single(l => l.ClassId == quarta.Id).Value);
    }

    [Theory]
    // DM 16/3/1998: Ki = 3 dB when the impulses repeat at least 10 times in an hour by day, 2 at night.
    [InlineData("Diurno", 10, 3)]
    [InlineData("Diurno", 9, 0)]
    [InlineData("Notturno", 2, 3)]
    public void An_impulsive_sources_penalty_reaches_its_corrected_level(string nomeFascia, int impulsi, double ki)
    {
        Analisi.LoadModules();
        var inizio = nomeFascia == "Diurno" ? Giorno.AddHours(10) : Giorno.AddHours(23);
        var serie = new TimeHistory { Name = "LAeq", Period = 60000, Timestamps = Enumerable.Range(1, 30).Select(i => inizio.AddMinutes(i)).ToArray() };
        serie.Values = serie.Timestamps.Select(_ => new[] { 60.0 }).ToArray();
        var s = new Sorgente { Name = "S", Intervalli = [new IntervalloDateTime(inizio, inizio.AddMinutes(30))] };
        var sorgenteImpulsi = new Sorgente { Name = TimeSerie.NAME_SERIE_IMPULSE, Intervalli = Enumerable.Range(0, impulsi).Select(i => new IntervalloDateTime(inizio.AddMinutes(2 * i + 1), inizio.AddMinutes(2 * i + 1).AddMilliseconds(200))).ToList() };
        var normativa = GiornoENotte();
        var fascia = normativa.FasceOrarie.Single(f => f.Name == nomeFascia);

        // As AnalisiLivelliAmbientaliVM.Calcola gives the source its penalties before the levels.
        s.Impulsi = normativa.FasceOrarie.Select(f => ImpulsiSorgente.Penalità(s, sorgenteImpulsi, f)).Where(i => i != null).ToList();
        var r = Analisi.AnalisiSorgenti.CalcolaLivelloCorretto(CalcolaLivelloCorrettoParameters.PerFascia(
            s, new MeasureDoc { Id = "doc", parameter = "LAeq", period = 60000 }, fascia, serie, normativa, [], false));

        Assert.Equal(ki, r.Ki);
        Assert.Equal(r.LA + ki, r.LC, 6);
    }
}
