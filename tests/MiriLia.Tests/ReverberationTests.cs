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
}
