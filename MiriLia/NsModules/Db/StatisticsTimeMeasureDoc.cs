namespace MiriLia.NsModules.Db;

/// <summary>A measurement of level statistics in time: each sample holds one percentage per level class.</summary>
public class StatisticsTimeMeasureDoc : MeasureDoc
{
    /// <summary>The level classes, each as its lower and upper bound (dB).</summary>
    public double[][] Classes { get; set; } = [];
}

/// <summary>One sample of a statistics measurement: its instant and its rows of class values.</summary>
public class StatisticsTimeValue
{
    public DateTime Timestamp { get; set; }
    public double[][] Values { get; set; } = [];
}
