namespace MiriLia.NsModules.Db;

/// <summary>
/// A value a cursor reads on a plot: the name of the parameter (the series, or a quantity such as
/// a decay's intercept) and its value there.
/// </summary>
public class CursorPosition
{
    public CursorPosition(string parameterName, double parameterValue, bool visible = true, int index = -1)
    {
        ParameterName = parameterName;
        ParameterValue = parameterValue;
        Visible = visible;
        Index = index;
    }

    public string ParameterName { get; set; }
    public double ParameterValue { get; set; }
    /// <summary>True when the cursor tab shows the value.</summary>
    public bool Visible { get; set; }
    /// <summary>Index of the sample read (-1 when the value is not a sample's).</summary>
    public int Index { get; set; }

    /// <summary>The value as the tooltips show it: "name: value".</summary>
    public string Label => $"{ParameterName}: {ParameterValue:N2}";
}
