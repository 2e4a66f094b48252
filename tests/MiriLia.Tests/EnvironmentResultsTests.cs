using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.Tests;

/// <summary>The environment program's Lden, most disturbing period, tones and default standard.</summary>
public class EnvironmentResultsTests
{
    static DateTime Ora(int h) => new DateTime(1, 1, 1, h, 0, 0);
    static readonly DateTime Giorno = new(2026, 1, 1);

    /// <summary>Hourly samples stamped at the end of each hour from Giorno, the level of hour h (1, 2, …) given by livello.</summary>
    static TimeHistory Orarie(int ore, Func<int, double> livello) => new()
    {
        Period = 3600000,
        Timestamps = Enumerable.Range(1, ore).Select(h => Giorno.AddHours(h)).ToArray(),
        Values = Enumerable.Range(1, ore).Select(h => new[] { livello(h) }).ToArray()
    };

    static readonly FasciaOraria[] Fasce =
    [
        new() { Name = "Day", Start = Ora(7), End = Ora(19) },
        new() { Name = "Evening", Start = Ora(19), End = Ora(23), LdenModifier = 5 },
        new() { Name = "Night", Start = Ora(23), End = Ora(7), LdenModifier = 10 },
    ];

    [Fact]
    public void Lden_over_two_days_keeps_each_slot_level()
    {
        Analisi.LoadModules();
        // Over two days: day 65, evening 58, night 50 dB.
        var misura = Orarie(48, h => (h - 1) % 24 + 1 is var o && o >= 8 && o <= 19 ? 65 : o >= 20 && o <= 23 ? 58 : 50);
        var dueGiorni = new IntervalloDateTime(Giorno, Giorno.AddDays(2));
        var s = new Sorgente { Name = "S", Intervalli = [new IntervalloDateTime(Giorno, Giorno.AddDays(2))] };

        var r = Analisi.AnalisiLden.Lden(Fasce, misura, dueGiorni, "LAeq", s, Analisi.AnalisiSorgenti, UnitàDiMisura.dB, []);

        // As over one day: Lden = 10·lg((12·10^6.5 + 4·10^6.3 + 8·10^6)/24) = 63.52 → 64.
        Assert.Equal([65, 58, 50], r.Levels.Select(l => Math.Round(l.Leq, 6)));
        Assert.Equal(64, r.Lden.L);
    }

    [Fact]
    public void Lden_slot_without_data_has_no_level()
    {
        Analisi.LoadModules();
        var misura = Orarie(24, h => 60);
        // The source is active only in the day slot.
        var s = new Sorgente { Name = "S", Intervalli = [new IntervalloDateTime(Giorno.AddHours(8), Giorno.AddHours(18))] };

        var r = Analisi.AnalisiLden.Lden(Fasce, misura, new IntervalloDateTime(Giorno, Giorno.AddDays(1)), "LAeq", s, Analisi.AnalisiSorgenti, UnitàDiMisura.dB, []);

        Assert.Equal([0d, 0d], r.Levels.Skip(1).Select(l => l.L));
    }

    [Fact]
    public void Fresh_settings_hold_the_reference_times_and_the_Lden_slots()
    {
        Analisi.LoadModules();
        // As Configurator.Save writes the settings and the next start reads them.
        var normative = JsonConvert.DeserializeObject<Configurator>(JsonConvert.SerializeObject(new Configurator(), Formatting.Indented)).MainSettings2.Normative;
        Assert.Equal(2, normative.Count);

        // The reference times: the most disturbing period of the day (06-22) and of the nights (22-06) that
        // the day's data reach into.
        var misura = Orarie(24, h => h >= 7 && h <= 20 ? 65 : h >= 21 && h <= 22 ? 58 : 50);
        var periodi = PeriodoMaggiorRumore.Calcola(misura, TimeSpan.FromHours(1), normative[1].FasceOrarie);
        Assert.Equal([("Day", 65d, Giorno.AddHours(6)), ("Night", 50d, Giorno), ("Night", 50d, Giorno.AddHours(22))],
            periodi.Select(p => (p.Fascia, p.Leq, p.Intervallo.Start)));

        // The Lden slots 06-20, 20-22 (+5), 22-06 (+10): 10·lg((14·10^6.5 + 2·10^6.3 + 8·10^6)/24) = 63.70 → 64.
        var s = new Sorgente { Name = "S", Intervalli = [new IntervalloDateTime(Giorno, Giorno.AddDays(1))] };
        var r = Analisi.AnalisiLden.Lden(normative[0].FasceOrarie, misura, new IntervalloDateTime(Giorno, Giorno.AddDays(1)), "LAeq", s, Analisi.AnalisiSorgenti, UnitàDiMisura.dB, []);
        Assert.Equal([65, 63, 60], r.Levels.Select(l => Math.Round(l.L, 6)));
        Assert.Equal(64, r.Lden.L);
    }

    [Fact]
    public void Minimum_sonogram_keeps_the_last_partial_window()
    {
        // 1-s samples over 10 min 30 s from 10:00; 70 dB in the last 30 s, 50 dB before.
        var t0 = new DateTime(2026, 1, 1, 10, 0, 0);
        var par = new SpettroDeiMinimiParam
        {
            Durata = TimeSpan.FromMinutes(1),
            Serie = new TimeHistory
            {
                Period = 1000,
                Timestamps = Enumerable.Range(1, 630).Select(i => t0.AddSeconds(i)).ToArray(),
                Values = Enumerable.Range(1, 630).Select(i => new[] { i > 600 ? 70d : 50d }).ToArray()
            },
            Intervalli = [new IntervalloDateTime(t0, t0.AddSeconds(630))],
        };

        var minimi = SpettriMedi.CalcolaSonogrammaDeiMinimi(par, []);

        Assert.Equal(Enumerable.Range(1, 10).Select(m => t0.AddMinutes(m)).Append(t0.AddSeconds(630)), minimi.Timestamps);
        Assert.Equal(70d, minimi.Values[^1][0]);
    }

    [Fact]
    public void Most_disturbing_period_of_a_spectrum_takes_its_broadband_level()
    {
        // Ten bands at 40 dB, one of them at 80 dB in the second hour: 10·lg(10^8 + 9·10^4) = 80.004 dB.
        double[] Spettro(double l1k) => [.. Enumerable.Repeat(40d, 5), l1k, .. Enumerable.Repeat(40d, 4)];
        var serie = new TimeHistory
        {
            Period = 3600000,
            Timestamps = [Giorno.AddHours(8), Giorno.AddHours(9), Giorno.AddHours(10)],
            Values = [Spettro(40), Spettro(80), Spettro(40)]
        };
        List<FasciaOraria> fasce = [new() { Name = "Day", Start = Ora(6), End = Ora(22) }];

        var periodo = Assert.Single(PeriodoMaggiorRumore.Calcola(serie, TimeSpan.FromHours(1), fasce));

        Assert.Equal(Giorno.AddHours(8), periodo.Intervallo.Start);
        Assert.Equal(10 * Math.Log10(1e8 + 9e4), periodo.Leq, 6);
    }
}
