namespace MiriLia.NsModules.Db;

/// <summary>What the axis settings dialog shows: the time axis, the frequency axis.</summary>
public class SetAxisScaleParameter
{
    public bool ShowTimeAxis { get; set; } = true;
    public bool ShowFrequencyAxis { get; set; } = true;
}
