// Stands in for ScottPlot 4's WPF control: holds a Plot, keeps its size in step and lets the mouse drag; draws nothing.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ScottPlot.WPF;

namespace ScottPlot;

public class WpfPlot : System.Windows.Controls.Control
{
    public static readonly RoutedEvent AxesChangedEvent =
        EventManager.RegisterRoutedEvent(nameof(AxesChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WpfPlot));

    AxisLimits _renderedLimits = AxisLimits.None;
    bool _rendering;

    public WpfPlot()
    {
        SizeChanged += (sender, e) =>
        {
            Plot.Resize((float)e.NewSize.Width, (float)e.NewSize.Height);
            Render();
        };
        _ = new MouseDrag(this);
    }

    public Plot Plot { get; } = new();

    /// <summary>Raised by Render when the limits differ from those of the previous render.</summary>
    public event RoutedEventHandler AxesChanged
    {
        add => AddHandler(AxesChangedEvent, value);
        remove => RemoveHandler(AxesChangedEvent, value);
    }

    public void Render(bool skipIfCurrentlyRendering = false)
    {
        if (_rendering && skipIfCurrentlyRendering)
            return;
        _rendering = true;
        try
        {
            Plot.Render();
            var limits = Plot.GetAxisLimits();
            if (!limits.Equals(_renderedLimits))
            {
                _renderedLimits = limits;
                RaiseEvent(new RoutedEventArgs(AxesChangedEvent, this));
            }
        }
        finally
        {
            _rendering = false;
        }
    }

    /// <summary>Empties the plot and sets back its axes and layout.</summary>
    public void Reset()
    {
        Plot.Reset();
        Render();
    }

    /// <summary>Data coordinates under the mouse pointer.</summary>
    public (double x, double y) GetMouseCoordinates()
    {
        var position = Mouse.GetPosition(this);
        return (Plot.XAxis.Dims.GetUnit(position.X), Plot.YAxis.Dims.GetUnit(position.Y));
    }

    /// <summary>Paints a transparent surface only, so that the mouse reaches the control.</summary>
    protected override void OnRender(DrawingContext drawingContext) =>
        drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
}
