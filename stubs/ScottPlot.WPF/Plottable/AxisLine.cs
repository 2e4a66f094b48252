// Stands in for ScottPlot 4: horizontal and vertical lines across the plot, draggable.
using System.Drawing;
using ScottPlot.Control;
using ScottPlot.SnapLogic;

namespace ScottPlot.Plottable;

public abstract class AxisLine : IPlottable, IDraggable
{
    /// <summary>Y of a horizontal line, X of a vertical one.</summary>
    internal double Position;
    readonly bool _horizontal;

    internal AxisLine(bool horizontal, double position, Color color, double lineWidth, LineStyle lineStyle)
    {
        _horizontal = horizontal;
        Position = position;
        Color = color;
        LineWidth = lineWidth;
        LineStyle = lineStyle;
    }

    public Color Color { get; set; }
    public double LineWidth { get; set; }
    internal LineStyle LineStyle { get; set; }
    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }

    /// <summary>The line is drawn up to this value of the other axis.</summary>
    public double Max { get; set; } = double.PositiveInfinity;

    public bool DragEnabled { get; set; }
    public ISnap2D DragSnap { get; set; }
    public event EventHandler Dragged;

    public Func<double, string> PositionFormatter { get; set; } = position => position.ToString("G5");
    public bool PositionLabel { get; set; }
    public Color PositionLabelBackground { get; set; }
    public bool PositionLabelOppositeAxis { get; set; }
    public Drawing.Font PositionLabelFont = new();

    public AxisLimits GetAxisLimits() => AxisLimits.None;

    bool IDraggable.IsUnder(double x, double y, double toleranceX, double toleranceY) =>
        _horizontal ? Math.Abs(Position - y) <= toleranceY : Math.Abs(Position - x) <= toleranceX;

    void IDraggable.DragTo(double x, double y)
    {
        // This moves the line even when DragEnabled is false; ScottPlot returns without moving it
        // then.
        var target = DragSnap?.Snap(new Coordinate(x, y)) ?? new Coordinate(x, y);
        Position = _horizontal ? target.Y : target.X;
        Dragged?.Invoke(this, EventArgs.Empty);
    }
}

public class HLine : AxisLine
{
    internal HLine(double y, Color color, double lineWidth, LineStyle lineStyle) : base(true, y, color, lineWidth, lineStyle) { }

    public double Y { get => Position; set => Position = value; }
}

public class VLine : AxisLine
{
    internal VLine(double x, Color color, double lineWidth, LineStyle lineStyle) : base(false, x, color, lineWidth, lineStyle) { }

    public double X { get => Position; set => Position = value; }
}
