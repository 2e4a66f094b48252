// Stands in for ScottPlot 4: axis limits, coordinates and pixel padding.
namespace ScottPlot;

public struct AxisLimits
{
    public readonly double XMin, XMax, YMin, YMax;

    public AxisLimits(double xMin, double xMax, double yMin, double yMax)
    {
        XMin = xMin; XMax = xMax; YMin = yMin; YMax = yMax;
    }

    /// <summary>Limits of something that takes no room in data units (lines, spans, labels).</summary>
    internal static readonly AxisLimits None = new(double.NaN, double.NaN, double.NaN, double.NaN);

    /// <summary>Smallest and largest finite values of both series; NaN where a series has none.</summary>
    internal static AxisLimits Of(IEnumerable<double> xs, IEnumerable<double> ys)
    {
        var (xMin, xMax) = Range(xs);
        var (yMin, yMax) = Range(ys);
        return new AxisLimits(xMin, xMax, yMin, yMax);
    }

    internal AxisLimits Expand(AxisLimits other) =>
        new(Min(XMin, other.XMin), Max(XMax, other.XMax), Min(YMin, other.YMin), Max(YMax, other.YMax));

    static (double min, double max) Range(IEnumerable<double> values)
    {
        double min = double.NaN, max = double.NaN;
        foreach (var v in values ?? [])
        {
            if (!double.IsFinite(v)) continue;
            min = Min(min, v);
            max = Max(max, v);
        }
        return (min, max);
    }

    static double Min(double a, double b) => double.IsNaN(a) ? b : double.IsNaN(b) ? a : Math.Min(a, b);
    static double Max(double a, double b) => double.IsNaN(a) ? b : double.IsNaN(b) ? a : Math.Max(a, b);
}

public class Coordinate
{
    public readonly double X, Y;

    public Coordinate(double x, double y)
    {
        X = x; Y = y;
    }
}

/// <summary>Space in pixels between the figure edges and the data area.</summary>
public struct PixelPadding
{
    public readonly float Left, Right, Bottom, Top;

    public PixelPadding(float left, float right, float bottom, float top)
    {
        Left = left; Right = right; Bottom = bottom; Top = top;
    }
}
