/*
 * Wraps a ScottPlot AxisLine so callers set visibility, color, dragging, width and labels through
 * one object. The constructor routes label text through the owning plot, tagged with orientation
 * and id.
 */
using System.Drawing;
using ScottPlot.Plottable;

namespace MiriLia.Modules.Plotter;

public class NsLineBase
{
    protected PlotBase _plot;
    protected bool _vertical;

    public NsLineBase(AxisLine line, int id, bool vertical, PlotBase plot)
    {
        Line = line;
        Id = id;
        // The formatter reads Id, _plot and _vertical only when a label is drawn, so assigning
        // them after this hook is fine.
        Line.PositionFormatter = CursorPositionFormatter;
        _plot = plot;
        _vertical = vertical;
    }
    
    public int Id { get; set; }
    public AxisLine Line { get; set; }

    public bool IsVisible
    {
        get { return Line.IsVisible; }
        set { Line.IsVisible = value; }
    }
    
    public Color Color
    {
        get { return Line.Color; }
        set
        {
            Line.Color = value;
            // The label background follows the line color, so each label matches its line.
            Line.PositionLabelBackground = value;
        }
    }

    public bool DragEnabled
    {
        get { return Line.DragEnabled; }
        set { Line.DragEnabled = value; }
    }
    
    public double LineWidth
    {
        get { return Line.LineWidth; }
        set { Line.LineWidth = value; }
    }

    public bool PositionLabel
    {
        get { return Line.PositionLabel; }
        set { Line.PositionLabel = value; }
    }

    public bool PositionLabelOppositeAxis
    {
        get { return Line.PositionLabelOppositeAxis; }
        set { Line.PositionLabelOppositeAxis = value; }
    }
    
    public virtual string CursorPositionFormatter(double arg)
    {
        // For example, a vertical line with Id 3 is tagged V3 and a horizontal one H3.
        string point = _vertical ? $"V{Id}" : $"H{Id}";
        return _plot.CursorPositionFormatter(point, _vertical, arg);
    }
}
