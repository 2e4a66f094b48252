// Stands in for ScottPlot 4: what every plottable has in common.
namespace ScottPlot.Plottable;

public interface IPlottable
{
    bool IsVisible { get; set; }
    int YAxisIndex { get; set; }

    /// <summary>Room the plottable takes in data units; NaN where it takes none.</summary>
    AxisLimits GetAxisLimits();
}
