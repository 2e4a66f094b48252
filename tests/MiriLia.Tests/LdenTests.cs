/*
 * Computes Lden with Analisi.AnalisiLden over one day of hourly samples split into three time
 * bands, with evening and night penalised by 5 and 10 dB. It checks each band's Leq and penalised
 * level, the rounded Lden and the whole-day Leq.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>Day-evening-night level through Analisi.AnalisiLden.</summary>
public class LdenTests
{
    [Fact]
    public void Lden_weighs_the_day_evening_and_night_levels_with_their_penalties()
    {
        // The modules are loaded before AnalisiLden and AnalisiSorgenti are read.
        Analisi.LoadModules();
        var d = new DateTime(2026, 1, 1);
        // Hourly samples stamped at the end of each hour: 01:00..07:00 and 24:00 night (52 dB),
        // 08:00..19:00 day (60 dB), 20:00..23:00 evening (55 dB).
        var ore = Enumerable.Range(1, 24).ToArray();
        // Hour 24 is the midnight stamp and falls to 52 dB, as does hour 7, which ends the 06–07
        // hour.
        double Livello(int h) => h >= 8 && h <= 19 ? 60 : h >= 20 && h <= 23 ? 55 : 52;
        var misura = new TimeHistory
        {
            Period = 3600000,
            Timestamps = ore.Select(h => d.AddHours(h)).ToArray(),
            Values = ore.Select(h => new[] { Livello(h) }).ToArray()
        };
        var giorno = new IntervalloDateTime(d, d.AddDays(1));
        var s = new Sorgente { Name = "S", Intervalli = [new IntervalloDateTime(d, d.AddDays(1))] };
        // The band limits are compared by hour of day only.
        DateTime Ora(int h) => new DateTime(1, 1, 1, h, 0, 0);
        // The night band runs from 23 to 7, across midnight.
        FasciaOraria[] fasce =
        [
            new() { Name = "Day", Start = Ora(7), End = Ora(19) },
            new() { Name = "Evening", Start = Ora(19), End = Ora(23), LdenModifier = 5 },
            new() { Name = "Night", Start = Ora(23), End = Ora(7), LdenModifier = 10 },
        ];

        var r = Analisi.AnalisiLden.Lden(fasce, misura, giorno, "LAeq", s, Analisi.AnalisiSorgenti, UnitàDiMisura.dB, []);

        // Ld = 60, Le = 55 (+5), Ln = 52 (+10); Lden = 10·lg((12·10^6 + 4·10^6 + 8·10^6.2)/24) = 60.77 → 61.
        Assert.Equal([60, 55, 52], r.Levels.Select(l => Math.Round(l.Leq, 6)));
        // L adds the band's LdenModifier to its Leq: 55 + 5 = 60 and 52 + 10 = 62.
        Assert.Equal([60, 60, 62], r.Levels.Select(l => Math.Round(l.L, 6)));
        Assert.Equal(61, r.Lden.L);
        // The whole-day Leq: 10·lg((12·10^6 + 4·10^5.5 + 8·10^5.2)/24) = 57.61 dB.
        Assert.Equal(10 * Math.Log10((12e6 + 4 * Math.Pow(10, 5.5) + 8 * Math.Pow(10, 5.2)) / 24), r.Lden.Leq, 6);
    }
}
