// Stands in for ScottPlot 4: plottables that the mouse can drag.
namespace ScottPlot.Control;

internal interface IDraggable
{
    bool DragEnabled { get; }

    /// <summary>True when the point lies within the tolerances (in data units) of the plottable.</summary>
    bool IsUnder(double x, double y, double toleranceX, double toleranceY);

    /// <summary>Moves the plottable to the point and raises its Dragged event.</summary>
    void DragTo(double x, double y);
}
