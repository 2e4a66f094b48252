// Stands in for ScottPlot 4: shaded bands across the plot, between two X values or two Y values.
using System.Drawing;

namespace ScottPlot.Plottable;

/// <summary>
/// These spans cannot be dragged here. ScottPlot's HSpan and VSpan implement IDraggable with
/// DragEnabled.
/// </summary>
public class HSpan : IPlottable
{
    internal HSpan(double x1, double x2, Color color)
    {
        X1 = x1;
        X2 = x2;
        Color = color;
    }

    public double X1 { get; set; }
    public double X2 { get; set; }
    internal Color Color { get; }
    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }

    public AxisLimits GetAxisLimits() => AxisLimits.None;
}

public class VSpan : IPlottable
{
    internal VSpan(double y1, double y2, Color color)
    {
        Y1 = y1;
        Y2 = y2;
        Color = color;
    }

    public double Y1 { get; set; }
    public double Y2 { get; set; }
    internal Color Color { get; }
    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }

    public AxisLimits GetAxisLimits() => AxisLimits.None;
}
