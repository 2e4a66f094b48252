// Stands in for ScottPlot 4: evenly spaced values, X given by the sample rate.
using System.Drawing;

namespace ScottPlot.Plottable;

public class SignalPlot : IPlottable
{
    internal SignalPlot(double[] ys, double sampleRate, Color color)
    {
        Ys = ys;
        SampleRate = sampleRate;
        Color = color;
    }

    public double[] Ys { get; set; }
    /// <summary>Samples per X unit: sample i sits at X = i / SampleRate.</summary>
    internal double SampleRate { get; }
    internal Color Color { get; }
    public bool IsVisible { get; set; } = true;
    public int YAxisIndex { get; set; }

    public AxisLimits GetAxisLimits() => Ys.Length == 0 ? AxisLimits.None : AxisLimits.Of([0, (Ys.Length - 1) / SampleRate], Ys);
}
