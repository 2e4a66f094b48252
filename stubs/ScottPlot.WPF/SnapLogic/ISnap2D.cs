// Stands in for ScottPlot 4: the snap rule a draggable line applies to the mouse position.
namespace ScottPlot.SnapLogic;

public interface ISnap2D
{
    Coordinate Snap(Coordinate value);
}
