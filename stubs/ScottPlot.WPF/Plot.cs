// Stands in for ScottPlot 4: the plot keeps its plottables, axes, limits and layout; it draws nothing.
using System.Drawing;
using ScottPlot.Drawing;
using ScottPlot.Plottable;
using ScottPlot.Renderable;

namespace ScottPlot;

public class Plot
{
    /// <summary>Colours given in turn to plottables added without one (the Category10 palette).</summary>
    static readonly Color[] Palette = [.. new[] { 0x1F77B4, 0xFF7F0E, 0x2CA02C, 0xD62728, 0x9467BD, 0x8C564B, 0xE377C2, 0x7F7F7F, 0xBCBD22, 0x17BECF }
        .Select(rgb => Color.FromArgb(255, Color.FromArgb(rgb)))];

    readonly List<IPlottable> _plottables = [];
    int _nextColor;
    float _width = 800, _height = 600;
    float? _left, _right, _bottom, _top, _padding;
    PixelPadding? _manualDataArea;

    public Plot()
    {
        Reset();
    }

    public Axis XAxis { get; private set; }
    public Axis XAxis2 { get; private set; }
    public Axis YAxis { get; private set; }
    public Axis YAxis2 { get; private set; }
    internal string TitleText { get; private set; }
    internal bool TitleBold { get; private set; }
    internal bool LegendVisible { get; private set; }
    internal Alignment LegendLocation { get; private set; } = Alignment.UpperCenter;

    Axis[] Axes => [XAxis, XAxis2, YAxis, YAxis2];

    internal Axis XAxisOf(int index) => index == 1 ? XAxis2 : XAxis;
    internal Axis YAxisOf(int index) => index == 1 ? YAxis2 : YAxis;

    /// <summary>Back to an empty plot with unset limits and the default layout.</summary>
    internal void Reset()
    {
        _plottables.Clear();
        _nextColor = 0;
        XAxis = new Axis(0, true);
        XAxis2 = new Axis(1, true);
        YAxis = new Axis(0, false);
        YAxis2 = new Axis(1, false);
        TitleText = null;
        LegendVisible = false;
        _left = _right = _bottom = _top = _padding = null;
        _manualDataArea = null;
        ApplyLayout();
    }

    #region plottables

    T Add<T>(T plottable) where T : IPlottable
    {
        _plottables.Add(plottable);
        return plottable;
    }

    Color NextColor(Color? color) => color ?? Palette[_nextColor++ % Palette.Length];

    public Annotation AddAnnotation(string label, Alignment alignment) => Add(new Annotation(label, alignment));

    /// <summary>One bar per value, at positions 0, 1, 2…</summary>
    public BarPlot AddBar(double[] values, Color? color = null) =>
        Add(new BarPlot([.. Enumerable.Range(0, values.Length).Select(i => (double)i)], values, NextColor(color)));

    public Colorbar AddColorbar(Colormap colormap) => Add(new Colorbar(colormap));

    public Crosshair AddCrosshair(double x, double y) => Add(new Crosshair(x, y, NextColor(null)));

    public Heatmap AddHeatmap(double[,] intensities, Colormap colormap) => Add(new Heatmap(intensities, colormap));

    public HLine AddHorizontalLine(double y, Color? color = null, float width = 1, LineStyle style = LineStyle.Solid) =>
        Add(new HLine(y, NextColor(color), width, style));

    public VLine AddVerticalLine(double x, Color? color = null, float width = 1) =>
        Add(new VLine(x, NextColor(color), width, LineStyle.Solid));

    /// <summary>Band between two X values.</summary>
    public HSpan AddHorizontalSpan(double x1, double x2, Color? color = null) => Add(new HSpan(x1, x2, NextColor(color)));

    /// <summary>Band between two Y values.</summary>
    public VSpan AddVerticalSpan(double y1, double y2, Color? color = null) => Add(new VSpan(y1, y2, NextColor(color)));

    public ScatterPlot AddLine(double x1, double y1, double x2, double y2, Color? color = null, float lineWidth = 1) =>
        Add(new ScatterPlot([x1, x2], [y1, y2], NextColor(color), lineWidth, null, false));

    /// <summary>The line y = slope * x + offset between the two X values.</summary>
    public ScatterPlot AddLine(double slope, double offset, (double x1, double x2) xLimits, Color? color = null, float lineWidth = 1) =>
        AddLine(xLimits.x1, slope * xLimits.x1 + offset, xLimits.x2, slope * xLimits.x2 + offset, color, lineWidth);

    public DraggableMarkerPlot AddMarkerDraggable(double x, double y, MarkerShape shape, double size, Color? color = null) =>
        Add(new DraggableMarkerPlot(x, y, shape, size, NextColor(color)));

    /// <summary>Points joined by steps: each Y holds until the next X.</summary>
    public ScatterPlot AddScatterStep(double[] xs, double[] ys, Color? color = null, float lineWidth = 1, string label = null) =>
        Add(new ScatterPlot(xs, ys, NextColor(color), lineWidth, label, true));

    public SignalPlot AddSignal(double[] ys, double sampleRate) => Add(new SignalPlot(ys, sampleRate, NextColor(null)));

    public Tooltip AddTooltip(string label, double x, double y) => Add(new Tooltip(label, x, y));

    public void Clear()
    {
        _plottables.Clear();
        _nextColor = 0;
    }

    public void Remove(IPlottable plottable) => _plottables.Remove(plottable);

    /// <summary>In drawing order: the last one is drawn on top.</summary>
    public IPlottable[] GetPlottables() => [.. _plottables];

    public void Move(int oldIndex, int newIndex)
    {
        var plottable = _plottables[oldIndex];
        _plottables.RemoveAt(oldIndex);
        _plottables.Insert(Math.Min(newIndex, _plottables.Count), plottable);
    }

    public void MoveFirst(IPlottable plottable)
    {
        if (_plottables.Remove(plottable))
            _plottables.Insert(0, plottable);
    }

    public void MoveLast(IPlottable plottable)
    {
        if (_plottables.Remove(plottable))
            _plottables.Add(plottable);
    }

    #endregion

    #region limits

    /// <summary>Room taken by the visible plottables of the bottom axis and the given Y axis; NaN where they take none
    /// (every plottable is on the bottom axis).</summary>
    public AxisLimits GetDataLimits(int yAxisIndex = 0)
    {
        var limits = AxisLimits.None;
        foreach (var p in _plottables.Where(p => p.IsVisible))
        {
            var l = p.GetAxisLimits();
            limits = limits.Expand(new AxisLimits(l.XMin, l.XMax,
                p.YAxisIndex == yAxisIndex ? l.YMin : double.NaN, p.YAxisIndex == yAxisIndex ? l.YMax : double.NaN));
        }
        return limits;
    }

    public AxisLimits GetAxisLimits(int xAxisIndex = 0, int yAxisIndex = 0)
    {
        var (x, y) = (XAxisOf(xAxisIndex).Dims, YAxisOf(yAxisIndex).Dims);
        return new AxisLimits(x.Min, x.Max, y.Min, y.Max);
    }

    public void SetAxisLimits(double? xMin = null, double? xMax = null, double? yMin = null, double? yMax = null, int xAxisIndex = 0, int yAxisIndex = 0)
    {
        XAxisOf(xAxisIndex).Dims.SetAxis(xMin, xMax);
        YAxisOf(yAxisIndex).Dims.SetAxis(yMin, yMax);
    }

    public void SetAxisLimitsX(double xMin, double xMax, int xAxisIndex = 0) => XAxisOf(xAxisIndex).Dims.SetAxis(xMin, xMax);

    public void SetAxisLimitsY(double yMin, double yMax, int yAxisIndex = 0) => YAxisOf(yAxisIndex).Dims.SetAxis(yMin, yMax);

    /// <summary>Limits set later stay inside these.</summary>
    public void SetOuterViewLimits(double xMin, double xMax, double yMin, double yMax, int xAxisIndex = 0, int yAxisIndex = 0)
    {
        XAxisOf(xAxisIndex).Dims.SetBoundsOuter(xMin, xMax);
        YAxisOf(yAxisIndex).Dims.SetBoundsOuter(yMin, yMax);
    }

    /// <summary>Fits the unlocked Y axes to their data (all drawn against the bottom axis, the only X axis that holds any),
    /// with a margin (fraction of the span) above and below.</summary>
    public void AxisAutoY(double margin = .1, int xAxisIndex = 0)
    {
        foreach (var y in new[] { YAxis, YAxis2 }.Where(a => !a.Dims.IsLocked))
        {
            var data = GetDataLimits(y.AxisIndex);
            Fit(y.Dims, data.YMin, data.YMax, margin);
        }
    }

    /// <summary>Gives the axes whose limits are still unset the range of their data.</summary>
    void AxisAutoUnset()
    {
        foreach (var axis in Axes.Where(a => a.Dims.IsNan && !(a.IsHorizontal && a.AxisIndex != 0)))
        {
            var data = GetDataLimits(axis.IsHorizontal ? 0 : axis.AxisIndex);
            if (axis.IsHorizontal)
                Fit(axis.Dims, data.XMin, data.XMax, .05);
            else
                Fit(axis.Dims, data.YMin, data.YMax, .1);
        }
    }

    /// <summary>A single value gets a unit-wide range around it; no data leaves the limits as they are.</summary>
    static void Fit(AxisDimensions dims, double min, double max, double margin)
    {
        if (double.IsNaN(min))
            return;
        double pad = max > min ? (max - min) * margin : .5;
        dims.SetLimits(min - pad, max + pad);
    }

    #endregion

    #region layout

    /// <summary>Space in pixels given to the left, right, bottom and top axes, plus a padding around the data area; a missing value keeps the current one.</summary>
    public void Layout(float? left = null, float? right = null, float? bottom = null, float? top = null, float? padding = null)
    {
        (_left, _right, _bottom, _top, _padding) = (left ?? _left, right ?? _right, bottom ?? _bottom, top ?? _top, padding ?? _padding);
        ApplyLayout();
    }

    /// <summary>Fixes the data area at this padding from the figure edges, whatever the layout.</summary>
    public void ManualDataArea(PixelPadding padding)
    {
        _manualDataArea = padding;
        ApplyLayout();
    }

    /// <summary>Gives this plot the same data area as the other one.</summary>
    public void MatchLayout(Plot sourcePlot)
    {
        var (x, y) = (sourcePlot.XAxis.Dims, sourcePlot.YAxis.Dims);
        ManualDataArea(new PixelPadding(x.DataOffsetPx, x.FigureSizePx - x.DataOffsetPx - x.DataSizePx,
            y.FigureSizePx - y.DataOffsetPx - y.DataSizePx, y.DataOffsetPx));
    }

    public void Resize(float width, float height)
    {
        (_width, _height) = (width, height);
        ApplyLayout();
    }

    void ApplyLayout()
    {
        float pad = _padding ?? 5;
        var area = _manualDataArea ?? new PixelPadding((_left ?? 60) + pad, (_right ?? 10) + pad, (_bottom ?? 40) + pad, (_top ?? 20) + pad);
        foreach (var axis in Axes)
        {
            if (axis.IsHorizontal)
                axis.Dims.SetPadding(area.Left, area.Right);
            else
                axis.Dims.SetPadding(area.Top, area.Bottom);
            axis.Dims.Resize(axis.IsHorizontal ? _width : _height);
        }
    }

    #endregion

    #region labels

    public void Title(string label, bool? bold = null)
    {
        TitleText = label;
        TitleBold = bold ?? TitleBold;
    }

    public void XLabel(string label) => XAxis.Label(label);

    public void YLabel(string label) => YAxis.Label(label);

    public void XTicks(double[] positions, string[] labels) => XAxis.ManualTickPositions(positions, labels);

    public void YTicks(double[] positions, string[] labels) => YAxis.ManualTickPositions(positions, labels);

    public Renderable.Legend Legend(bool enable = true, Alignment? location = null)
    {
        LegendVisible = enable;
        LegendLocation = location ?? LegendLocation;
        _legend.IsVisible = LegendVisible;
        _legend.Location = LegendLocation;
        return _legend;
    }

    readonly Renderable.Legend _legend = new();

    #endregion

    /// <summary>Draws nothing: sets the limits still unset from the data, as a render would.</summary>
    public void Render(bool lowQuality = false) => AxisAutoUnset();

    /// <summary>A blank white image of the figure size times the scale.</summary>
    public Bitmap GetBitmap(bool lowQuality = false, double scale = 1)
    {
        Render(lowQuality);
        var bitmap = new Bitmap(Math.Max(1, (int)(_width * scale)), Math.Max(1, (int)(_height * scale)));
        using var graphics = Graphics.FromImage(bitmap);
        graphics.Clear(Color.White);
        return bitmap;
    }
}
