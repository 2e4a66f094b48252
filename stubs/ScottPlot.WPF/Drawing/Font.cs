// Stands in for ScottPlot 4: the font settings of a label.
namespace ScottPlot.Drawing;

public class Font
{
    public string Name { get; set; } = "Segoe UI";
    public float Size = 12;
}
