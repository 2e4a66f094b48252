namespace MiriLia.NsModules.Db;

/// <summary>What the axis settings dialog shows: the time axis, the frequency axis.</summary>
public class SetAxisScaleParameter
{
    public bool ShowTimeAxis { get; set; } = true;
    public bool ShowFrequencyAxis { get; set; } = true;
    /// <summary>The first measurement of the active view (a Misura of the WPF library, which this project can't name).</summary>
    public object FirstMisuraAssociata { get; set; }
}
