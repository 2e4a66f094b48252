using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>NsIsolation's measurement jobs that need no window (issue 9).</summary>
public class IsolationStartTests
{
    /// <summary>J6: a hand-entered spectrum read from CSV, one row per period from the start.</summary>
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
}
