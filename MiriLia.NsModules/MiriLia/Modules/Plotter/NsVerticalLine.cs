/*
 * Wraps a ScottPlot VLine as a vertical plotter line and exposes its X position.
 */
namespace MiriLia.Modules.Plotter;

public class NsVerticalLine : NsLineBase
{
    public NsVerticalLine(ScottPlot.Plottable.VLine line, int id, PlotBase plot) 
        : base(line, id, true, plot)
    {
    }

    public double X
    {
        get{ return ((ScottPlot.Plottable.VLine)Line).X; }
        set{ ((ScottPlot.Plottable.VLine)Line).X = value; }
    }
}
