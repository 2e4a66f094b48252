// Stands in for ScottPlot 4: a series of X/Y points joined by lines (or steps).
using System.Drawing;

namespace ScottPlot.Plottable;

public class ScatterPlot : IPlottable
{
    internal ScatterPlot(double[] xs, double[] ys, Color color, double lineWidth, string label, bool stepDisplay)
    {
        Xs = xs;
        Ys = ys;
        Color = color;
        LineWidth = lineWidth;
        Label = label;
        StepDisplay = stepDisplay;
    }

    public double[] Xs { get; set; }
    public double[] Ys { get; set; }
    public Color Color { get; set; }
    public double LineWidth { get; set; }
    public LineStyle LineStyle { get; set; }
    public string Label { get; set; }
    internal bool StepDisplay { get; }
    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }
    public int PointCount => Xs.Length;

    public AxisLimits GetAxisLimits() => AxisLimits.Of(Xs, Ys);

    /// <summary>The point whose X is closest to x (the first one on a tie).</summary>
    public (double x, double y, int index) GetPointNearestX(double x)
    {
        int nearest = 0;
        for (int i = 1; i < Xs.Length; i++)
            if (Math.Abs(Xs[i] - x) < Math.Abs(Xs[nearest] - x))
                nearest = i;
        return (Xs[nearest], Ys[nearest], nearest);
    }
}
