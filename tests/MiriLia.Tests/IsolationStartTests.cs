using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>NsIsolation's measurement jobs that need no window.</summary>
public class IsolationStartTests
{
    /// <summary>A hand-entered spectrum read from CSV, one row per period from the start.</summary>
    [Fact]
    public void ManualImportReadsBandsAndRowsFromCsv()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        File.WriteAllLines(path, ["Time;125;250;500", "0;45,5;40;38,2", "1;46;41,5;37"]);
        var start = new DateTime(2026, 1, 1, 10, 0, 0);
        try
        {
            var (th, bands) = TimeHistory.FromCsvWithBands(path, start, 100);

            Assert.Equal([125.0, 250.0, 500.0], bands);
            Assert.Equal([start, start.AddMilliseconds(100)], th.Timestamps);
            Assert.Equal([45.5, 40.0, 38.2], th.Values[0]);
            Assert.Equal([46.0, 41.5, 37.0], th.Values[1]);
        }
        finally
        {
            File.Delete(path);
        }
    }
    /// <summary>The room picked on a floor plan is the area of the clicked colour up to its walls.</summary>
    [Fact]
    public void RoomPickedOnThePlanStopsAtTheWalls()
    {
        const int B = -1, W = 0, V = 7;
        // 5 x 4 plan: a room (B) closed by a wall (W) in column 2, another room of the same colour right of it.
        int[] plan =
        [
            B, B, W, B, B,
            B, B, W, B, B,
            B, B, W, B, B,
            B, B, W, W, W,
        ];

        var painted = Images.RiempiArea(plan, 5, 1, 1, V);

        Assert.Equal([0, 1, 5, 6, 10, 11, 15, 16], painted.OrderBy(i => i));
        Assert.Equal([V, V, W, B, B], plan[..5]);
        Assert.Equal([V, V, W, W, W], plan[15..]);
    }
}
