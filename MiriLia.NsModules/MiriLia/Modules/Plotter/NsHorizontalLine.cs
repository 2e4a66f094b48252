/*
 * Wraps a ScottPlot HLine as a non-vertical plotter line and exposes its Y position.
 */
namespace MiriLia.Modules.Plotter;

public class NsHorizontalLine : NsLineBase
{
    public NsHorizontalLine(ScottPlot.Plottable.HLine line, int id, PlotBase plot) 
        : base(line, id, false, plot)
    {
    }

    public double Y
    {
        // The cast holds while Line still holds the HLine given to the constructor.
        get{ return ((ScottPlot.Plottable.HLine)Line).Y; }
        set{ ((ScottPlot.Plottable.HLine)Line).Y = value; }
    }
}
