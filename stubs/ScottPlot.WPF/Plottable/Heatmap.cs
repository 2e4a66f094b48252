// Stands in for ScottPlot 4: a grid of intensities shown through a colormap.
using ScottPlot.Drawing;

namespace ScottPlot.Plottable;

public class Heatmap : IPlottable
{
    internal Heatmap(double[,] intensities, Colormap colormap)
    {
        Update(intensities, colormap);
    }

    /// <summary>Row 0 is the top row of the grid.</summary>
    internal double[,] Intensities { get; private set; }
    internal Colormap Colormap { get; private set; }
    /// <summary>Intensities mapped to the two ends of the colormap.</summary>
    internal double Min { get; private set; }
    internal double Max { get; private set; }
    public double OffsetX { get; set; }
    internal double OffsetY { get; set; }
    public double CellWidth { get; set; } = 1;
    internal double CellHeight { get; set; } = 1;
    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }

    /// <summary>A null colormap keeps the current one; a missing min or max is taken from the data.</summary>
    public void Update(double[,] intensities, Colormap colormap = null, double? min = null, double? max = null)
    {
        Intensities = intensities;
        Colormap = colormap ?? Colormap;
        var values = intensities.Cast<double>().Where(double.IsFinite).DefaultIfEmpty(double.NaN);
        Min = min ?? values.Min();
        Max = max ?? values.Max();
    }

    public AxisLimits GetAxisLimits() =>
        new(OffsetX, OffsetX + Intensities.GetLength(1) * CellWidth, OffsetY, OffsetY + Intensities.GetLength(0) * CellHeight);
}
