using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The reverberation time of a decay as ReverbTableVM reads it from an impulse response: levels
/// to sound pressure, Schroeder's backward integration, back to levels, and the decay line fitted
/// on the T20 sector (−5 to −25 dB).
/// </summary>
public class ReverberationTests
{
    [Fact]
    public void T20_of_the_Schroeder_integrated_decay()
    {
        // An exponential decay of 120 dB/s sampled every 10 ms (T = 60/120 = 0.5 s).
        var start = new DateTime(2024, 1, 1);
        var th = new TimeHistory
        {
            Period = 10,
            Timestamps = Enumerable.Range(0, 100).Select(i => start.AddMilliseconds(10 * i)).ToArray(),
            Values = Enumerable.Range(0, 100).Select(i => new[] { 100 - 1.2 * i }).ToArray()
        };
        var integrale = FunzioniMatematiche.Schroeder(FunzioniMatematiche.dBToPascal(th, 4).GetValuesAt(0), th.Period / 1000)
            .Select(p => FunzioniMatematiche.PascalToDb(p, 1)).ToArray();
        // The integral of an exponential decays at its rate: the tail left after 1 s is 120 dB down.
        Assert.Equal(1.2, integrale[10] - integrale[11], 1);
        var settore = Enumerable.Range(0, 100).Where(i => integrale[0] - integrale[i] is >= 5 and <= 25).ToArray();
        double livelloT60 = 0;
        var retta = RettaDiDecadimento.Regressione(settore.Select(i => th.Timestamps[i].ToOADate()).ToArray(),
            settore.Select(i => integrale[i]).ToArray(), th.Timestamps[0].ToOADate(), ref livelloT60);
        Assert.Equal(500, retta.TempoDiRiverbero, 0);
    }

    static TimeHistory Serie(Func<int, double> livello) => new()
    {
        Period = 10,
        Timestamps = Enumerable.Range(0, 100).Select(i => new DateTime(2024, 1, 1).AddMilliseconds(10 * i)).ToArray(),
        Values = Enumerable.Range(0, 100).Select(i => new[] { livello(i) }).ToArray()
    };

    [Fact]
    public void Interrupted_noise_decay_T20_and_widest_dynamic_range()
    {
        // 90 dB held for 200 ms, then 1.2 dB every 10 ms (T = 0.5 s) down to a 30 dB background.
        var th = Serie(i => i < 20 ? 90 : Math.Max(30, 90 - 1.2 * (i - 19)));
        var rev = new Reverberation(5);
        Assert.Equal(DecayType.Sorgente, rev.IdentifyTypeDecay(th, [500]));
        Assert.Equal(DecayType.SchroederReferenced, rev.IdentifyTypeDecay(Serie(i => i < 10 ? 30 : Math.Max(30, 90 - 1.2 * (i - 10))), [500]));

        var dec = rev.GetSingleDecayIntervals(th, DecayType.ConstantTime);
        // Start 85 dB (84 dB at 240 ms); the T20 sector ends at 64.8 dB, the first level at or below 65 dB (400 ms).
        var t20 = dec.Valori.Settori[SettoriDecadimento.T20];
        Assert.Equal((240d, 400d), ((t20.Start - th.Timestamps[0]).TotalMilliseconds, (t20.End - th.Timestamps[0]).TotalMilliseconds));
        var settore = th.Filtra(t20);
        rev.CalcolaTempiDiRiverbero(dec, 500, DecayType.ConstantTime, SettoriDecadimento.T20, settore.Timestamps.Select(t => t.ToOADate()).ToArray(), settore.FirstValues.ToArray());
        Assert.Equal(500, dec.DecayLine[500].TempoDiRiverbero, 3);
        // From 85 dB down to 10 dB above the 30 dB background.
        Assert.Equal(45, rev.GetDinamicaMassima(th, 0, dec.Intervallo, dec.Valori.Max, DecayType.ConstantTime, new ReverberationSettings()).Item1);
    }
}
