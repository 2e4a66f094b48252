// Stands in for ScottPlot 4: text placed on the plot, at a corner (Annotation) or at a point (Tooltip).
namespace ScottPlot.Plottable;

public class Annotation : IPlottable
{
    internal Annotation(string label, Alignment alignment)
    {
        Label = label;
        Alignment = alignment;
    }

    internal string Label { get; }
    internal Alignment Alignment { get; }
    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }

    public AxisLimits GetAxisLimits() => AxisLimits.None;
}

public class Tooltip : IPlottable
{
    internal Tooltip(string label, double x, double y)
    {
        Label = label;
        X = x;
        Y = y;
    }

    internal string Label { get; }
    internal double X { get; }
    internal double Y { get; }
    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }

    public AxisLimits GetAxisLimits() => AxisLimits.None;
}
