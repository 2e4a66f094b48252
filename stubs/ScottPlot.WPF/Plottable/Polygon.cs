// Stands in for ScottPlot 4: a closed shape through X/Y corners.
namespace ScottPlot.Plottable;

public class Polygon : IPlottable
{
    internal Polygon(double[] xs, double[] ys)
    {
        Xs = xs;
        Ys = ys;
    }

    internal double[] Xs { get; }
    internal double[] Ys { get; }
    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }

    public AxisLimits GetAxisLimits() => AxisLimits.Of(Xs, Ys);
}
