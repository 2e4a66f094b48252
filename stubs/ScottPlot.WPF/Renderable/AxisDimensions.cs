// Stands in for ScottPlot 4: the limits of one axis and its size in pixels.
namespace ScottPlot.Renderable;

public class AxisDimensions
{
    readonly bool _inverted;
    float _padBefore, _padAfter;

    /// <param name="inverted">Vertical axes grow upwards while pixels grow downwards.</param>
    internal AxisDimensions(bool inverted)
    {
        _inverted = inverted;
    }

    /// <summary>NaN until the limits are set or fitted to the data.</summary>
    public double Min { get; private set; } = double.NaN;
    public double Max { get; private set; } = double.NaN;
    public double OuterBoundaryMin { get; private set; } = double.NegativeInfinity;
    public double OuterBoundaryMax { get; private set; } = double.PositiveInfinity;
    public bool IsNan => double.IsNaN(Min) || double.IsNaN(Max);
    public double Span => Max - Min;
    public double Center => (Min + Max) / 2;

    public float FigureSizePx { get; private set; }
    public float DataSizePx { get; private set; }
    public float DataOffsetPx { get; private set; }
    public double UnitsPerPx => Span / DataSizePx;

    /// <summary>While locked the limits keep their values.</summary>
    internal bool IsLocked { get; set; }

    public void SetAxis(double? min, double? max)
    {
        if (!IsLocked)
            SetLimits(min ?? Min, max ?? Max);
    }

    /// <summary>Sets the limits kept inside the outer boundary, whatever the lock.</summary>
    internal void SetLimits(double min, double max)
    {
        Min = Math.Max(min, OuterBoundaryMin);
        Max = Math.Min(max, OuterBoundaryMax);
    }

    public void SetBoundsOuter(double lower, double upper)
    {
        OuterBoundaryMin = lower;
        OuterBoundaryMax = upper;
    }

    public void Resize(float figureSizePx)
    {
        FigureSizePx = figureSizePx;
        DataOffsetPx = _padBefore;
        DataSizePx = Math.Max(1, figureSizePx - _padBefore - _padAfter);
    }

    /// <summary>Pixels left free before the data area (left or top) and after it; a missing after-padding stays as it is.</summary>
    public void SetPadding(float padBefore, float? padAfter = null)
    {
        _padBefore = padBefore;
        _padAfter = padAfter ?? _padAfter;
        Resize(FigureSizePx);
    }

    /// <summary>Pixel of a value, counted from the left (or top) edge of the figure.</summary>
    public double GetPixel(double unit) => DataOffsetPx + (_inverted ? Max - unit : unit - Min) / UnitsPerPx;

    /// <summary>Value at a pixel counted from the left (or top) edge of the figure.</summary>
    public double GetUnit(double pixel) => _inverted ? Max - (pixel - DataOffsetPx) * UnitsPerPx : Min + (pixel - DataOffsetPx) * UnitsPerPx;
}
