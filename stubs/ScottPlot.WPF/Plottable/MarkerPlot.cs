// Stands in for ScottPlot 4: a single marker, and the one the mouse can drag.
using System.Drawing;
using ScottPlot.Control;

namespace ScottPlot.Plottable;

public class MarkerPlot : IPlottable
{
    internal MarkerPlot(double x, double y, MarkerShape shape, double size, Color color)
    {
        X = x;
        Y = y;
        MarkerShape = shape;
        MarkerSize = size;
        Color = color;
    }

    public double X { get; set; }
    public double Y { get; set; }
    internal MarkerShape MarkerShape { get; }
    /// <summary>Diameter in pixels.</summary>
    internal double MarkerSize { get; }
    internal Color Color { get; }
    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }

    public AxisLimits GetAxisLimits() => AxisLimits.Of([X], [Y]);
}

public class DraggableMarkerPlot : MarkerPlot, IDraggable
{
    internal DraggableMarkerPlot(double x, double y, MarkerShape shape, double size, Color color) : base(x, y, shape, size, color) { }

    public bool DragEnabled { get; set; }
    public event EventHandler Dragged;

    bool IDraggable.IsUnder(double x, double y, double toleranceX, double toleranceY) =>
        Math.Abs(X - x) <= toleranceX && Math.Abs(Y - y) <= toleranceY;

    /// <summary>
    /// The point is taken as given. ScottPlot's DraggableMarkerPlot applies its DragSnap and drag
    /// limits, and does nothing while DragEnabled is false.
    /// </summary>
    void IDraggable.DragTo(double x, double y)
    {
        X = x;
        Y = y;
        Dragged?.Invoke(this, EventArgs.Empty);
    }
}
