// Stands in for ScottPlot 4: a horizontal and a vertical line crossing at a point.
using System.Drawing;

namespace ScottPlot.Plottable;

public class Crosshair : IPlottable
{
    public readonly HLine HorizontalLine;
    public readonly VLine VerticalLine;

    internal Crosshair(double x, double y, Color color)
    {
        HorizontalLine = new HLine(y, color, 1, LineStyle.Dash);
        VerticalLine = new VLine(x, color, 1, LineStyle.Dash);
    }

    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }

    public AxisLimits GetAxisLimits() => AxisLimits.None;
}
