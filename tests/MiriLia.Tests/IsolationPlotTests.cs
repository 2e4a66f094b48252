using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>The plots of part 009: the spacing of the decay plot's time ticks (ScottPlotSpectralDecay.RefreshTicks).</summary>
public class IsolationPlotTests
{
    /// <summary>The step nearest to range/ticks among 1, 2, 5 × 10^n: 700 ms lies 200 from 500 and 300 from 1000.</summary>
    [Theory]
    [InlineData(700, 500)]
    [InlineData(80, 100)]
    public void DecayTickStepIsRound(double step, double expected)
    {
        Assert.Equal(expected, FunzioniMatematiche.RoundToNearestDivisor(step), 9);
    }
}
