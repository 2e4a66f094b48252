// Stands in for ScottPlot 4: dragging of draggable plottables with the left mouse button of a WpfPlot.
using System.Windows.Input;
using ScottPlot.Control;

namespace ScottPlot.WPF;

internal class MouseDrag
{
    /// <summary>How far from a plottable, in pixels, a press still grabs it.</summary>
    const double GrabPx = 5;
    readonly WpfPlot _control;
    IDraggable _dragged;

    public MouseDrag(WpfPlot control)
    {
        _control = control;
        control.MouseLeftButtonDown += Down;
        control.MouseMove += Move;
        control.MouseLeftButtonUp += Up;
    }

    /// <summary>Grabs the topmost enabled draggable under the mouse.</summary>
    void Down(object sender, MouseButtonEventArgs e)
    {
        var plot = _control.Plot;
        _dragged = plot.GetPlottables().Reverse().OfType<IDraggable>().FirstOrDefault(d =>
        {
            var (p, (x, y)) = ((Plottable.IPlottable)d, Coordinates(e));
            var (xDims, yDims) = (plot.XAxis.Dims, plot.YAxisOf(p.YAxisIndex).Dims);
            return d.DragEnabled && !xDims.IsNan && !yDims.IsNan &&
                d.IsUnder(xDims.GetUnit(x), yDims.GetUnit(y), GrabPx * xDims.UnitsPerPx, GrabPx * yDims.UnitsPerPx);
        });
        if (_dragged != null)
            _control.CaptureMouse();
    }

    void Move(object sender, MouseEventArgs e)
    {
        if (_dragged is Plottable.IPlottable p)
        {
            var (x, y) = Coordinates(e);
            _dragged.DragTo(_control.Plot.XAxis.Dims.GetUnit(x), _control.Plot.YAxisOf(p.YAxisIndex).Dims.GetUnit(y));
            _control.Render();
        }
    }

    void Up(object sender, MouseButtonEventArgs e)
    {
        if (_dragged != null)
        {
            _dragged = null;
            _control.ReleaseMouseCapture();
        }
    }

    (double x, double y) Coordinates(MouseEventArgs e)
    {
        var position = e.GetPosition(_control);
        return (position.X, position.Y);
    }
}
