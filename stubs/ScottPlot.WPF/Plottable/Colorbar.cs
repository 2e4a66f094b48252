// Stands in for ScottPlot 4: the colour scale shown beside a heatmap.
using ScottPlot.Drawing;

namespace ScottPlot.Plottable;

public class Colorbar : IPlottable
{
    internal Colorbar(Colormap colormap)
    {
        Colormap = colormap;
    }

    internal Colormap Colormap { get; }
    public double MinValue { get; set; }
    public double MaxValue { get; set; } = 1;
    /// <summary>Tick positions as fractions of the bar (0 at MinValue, 1 at MaxValue).</summary>
    internal double[] TickPositions { get; private set; }
    internal string[] TickLabels { get; private set; }
    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }

    public void SetTicks(double[] fractions, string[] labels)
    {
        TickPositions = fractions;
        TickLabels = labels;
    }

    public AxisLimits GetAxisLimits() => AxisLimits.None;
}
