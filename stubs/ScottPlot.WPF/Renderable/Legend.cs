// Stands in for ScottPlot 4: the legend of a plot, whether it is shown, where, and its colours.
using System.Drawing;

namespace ScottPlot.Renderable;

public class Legend
{
    public bool IsVisible { get; set; }
    public Alignment Location { get; set; } = Alignment.UpperCenter;
    public Color FillColor { get; set; } = Color.White;
    public Color OutlineColor { get; set; } = Color.Black;
}
