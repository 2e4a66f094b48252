/*
 * Checks the indicator values and validity flags of one octave-band decay on the engine that the
 * loaded modules expose.
 */
using MiriLia.NsModules;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;

namespace MiriLia.Tests;

/// <summary>
/// Decay quality indicators (ISO 3382-2) through Analisi.ReverberationQualityIndex.
/// </summary>
public class ReverberationQualityTests
{
    /// <summary>
    /// The modules are loaded before the engine property is read, on every call.
    /// </summary>
    static IReverberationQualityIndex Engine()
    {
        Analisi.LoadModules();
        return Analisi.ReverberationQualityIndex;
    }

    [Fact]
    public void Indicators_of_a_good_octave_decay()
    {
        var q = Engine();
        // B·T = 0.71·1000·0.5 = 355 > 16.
        Assert.Equal(355, q.BT(1000, false, 0.5).Value, 6);
        Assert.True(q.BT(1000, false, 0.5).IsValid);
        // The dynamic range here is the level difference, 90 − 40 = 50 dB, and likewise 80 − 40 =
        // 40 dB for T20.
        Assert.Equal(50, q.BKMax(90, 40).Value, 6);
        Assert.Equal(40, q.BKT20(80, 40).Value, 6);
        Assert.True(q.Co(-0.999).IsValid);
        // C = 100·(T30/T20 − 1) = 5 %.
        Assert.Equal(5, q.Cu(1.0, 1.05).Value, 6);
        // ξ = 1000·(1 − r²) = 1000·(1 − 0.998001) = 2.0 ‰.
        Assert.Equal(1.999, q.NL(-0.999).Value, 6);
    }
}
