// Stands in for ScottPlot 4: one axis of a plot (label, limits, ticks).
using System.Drawing;
using ScottPlot.Ticks;

namespace ScottPlot.Renderable;

public class Axis
{
    public readonly AxisDimensions Dims;
    readonly AxisTicks _ticks = new();

    internal Axis(int axisIndex, bool isHorizontal)
    {
        AxisIndex = axisIndex;
        IsHorizontal = isHorizontal;
        Dims = new AxisDimensions(!isHorizontal);
    }

    internal int AxisIndex { get; }
    internal bool IsHorizontal { get; }
    internal string LabelText { get; private set; }
    internal Color? LabelColor { get; private set; }

    public void Label(string label, Color? color = null)
    {
        LabelText = label;
        LabelColor = color ?? LabelColor;
    }

    public void LockLimits(bool locked) => Dims.IsLocked = locked;

    /// <summary>Limits set later stay inside [min, max].</summary>
    public void SetBoundary(double min, double max) => Dims.SetBoundsOuter(min, max);

    public void ManualTickPositions(double[] positions, string[] labels)
    {
        _ticks.ManualPositions = positions;
        _ticks.ManualLabels = labels;
    }

    public void AutomaticTickPositions()
    {
        _ticks.ManualPositions = null;
        _ticks.ManualLabels = null;
    }

    public void TickLabelFormat(Func<double, string> tickFormatter) => _ticks.Formatter = tickFormatter;

    public void TickLabelStyle(float? rotation = null) => _ticks.Rotation = rotation ?? _ticks.Rotation;

    /// <summary>Tick labels read the positions as OLE Automation dates.</summary>
    public void DateTimeFormat(bool enable) => _ticks.DateTimeFormat = enable;

    public void Ticks(bool enable) => _ticks.Visible = enable;

    public (AxisDimensions dims, AxisTicks ticks) GetSettings(bool includeTicks) => (Dims, includeTicks ? _ticks : null);

    public Tick[] GetTicks(double min = double.NegativeInfinity, double max = double.PositiveInfinity) => _ticks.GetTicks(Dims, min, max);
}
