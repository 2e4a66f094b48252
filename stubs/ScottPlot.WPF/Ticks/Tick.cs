// Stands in for ScottPlot 4: one tick of an axis.
namespace ScottPlot.Ticks;

public class Tick
{
    public readonly double Position;
    public readonly string Label;
    public readonly bool IsMajor;

    internal Tick(double position, string label, bool isMajor)
    {
        Position = position; Label = label; IsMajor = isMajor;
    }
}
