// Stands in for ScottPlot 4: bars at given positions rising from a base value.
using System.Drawing;

namespace ScottPlot.Plottable;

public abstract class BarPlotBase : IPlottable
{
    public double[] Positions { get; set; }
    public double[] Values { get; set; }
    public double ValueBase { get; set; }
    public double BarWidth { get; set; } = .8;
    public Color BorderColor { get; set; }
    public Orientation Orientation { get; set; }
    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }

    /// <summary>Positions run along X for vertical bars and along Y for horizontal ones.</summary>
    public AxisLimits GetAxisLimits()
    {
        var along = AxisLimits.Of(Positions.Select(p => p - BarWidth / 2).Concat(Positions.Select(p => p + BarWidth / 2)), Values.Append(ValueBase));
        return Orientation == Orientation.Vertical ? along : new AxisLimits(along.YMin, along.YMax, along.XMin, along.XMax);
    }
}

public class BarPlot : BarPlotBase
{
    internal BarPlot(double[] positions, double[] values, Color color)
    {
        Positions = positions;
        Values = values;
        FillColor = color;
        FillColorNegative = color;
    }

    public Color FillColor { get; set; }
    /// <summary>Fill of the bars whose value lies below ValueBase.</summary>
    public Color FillColorNegative { get; set; }
    public float BorderLineWidth { get; set; } = 1;
}
