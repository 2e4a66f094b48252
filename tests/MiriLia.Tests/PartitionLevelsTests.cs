using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The levels of a partition (LevelsTableVM): each band of the source, receiving and background rows
/// is the energy average of the active measurements' levels.
/// </summary>
public class PartitionLevelsTests
{
    [Fact]
    public void Band_level_of_a_row_is_the_energy_average_of_the_measurements()
    {
        // 10 lg((10^6 + 10^7) / 2) = 10 lg(5.5e6) = 67.404 dB
        Assert.Equal(67.404, new[] { 60.0, 70.0 }.MediadB(), 3);
    }
}
