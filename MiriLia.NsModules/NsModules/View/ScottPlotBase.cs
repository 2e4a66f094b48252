using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using log4net;
using MiriLia.Modules.Plotter;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;
using ScottPlot.Plottable;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Base of the plots drawn on a ScottPlot control: the control and its plot, the plotted
    /// series (Signals) with the samples of the last one (_xs, _ys) and their ranges, the vertical
    /// and horizontal cursors (by key), the tooltips that show the values under a cursor and the
    /// highlighted zones. A cursor that is dragged hands the values under it to the main view
    /// model's plot commands.
    /// </summary>
    public partial class ScottPlotBase : PlotBase, IPlotter
    {
        protected MainWindowViewModel wp;
        protected double[] _xs = Array.Empty<double>();
        protected double[] _ys = Array.Empty<double>();
        protected double _minX, _maxX, _minY, _maxY;
        protected List<CursorBase> _cursori = new List<CursorBase>();
        protected UnitàDiMisura _unitàDiMisura = UnitàDiMisura.NonDefinito;
        protected ScalaGrafica _scalaGrafica = ScalaGrafica.Lineare;
        /// <summary>Plottables of each highlighted zone, by the id of what it highlights.</summary>
        protected Dictionary<string, List<IPlottable>> _evidenziazioni = new Dictionary<string, List<IPlottable>>();
        private readonly Dictionary<int, Tooltip> _tooltips = new Dictionary<int, Tooltip>();
        private readonly List<IPlottable> _punti = new List<IPlottable>();
        /// <summary>Range of the colour axis (heat maps); NaN on the other plots.</summary>
        protected double _minZ = double.NaN, _maxZ = double.NaN;

        public ScottPlotBase(WpfPlot control, MainWindowViewModel mainVM)
        {
            Control = control;
            wp = mainVM;
            if (Control != null)
            {
                Control.SizeChanged += Control_SizeChanged;
                Control.MouseUp += OmMouseUp;
            }
        }

        public string Id { get; } = Guid.NewGuid().ToString();

        public WpfPlot Control { get; }

        public Plot PlotCtl => Control.Plot;

        protected MainWindowViewModel _mainVM => wp;

        protected ILog Log => LogManager.GetLogger(GetType());

        /// <summary>The plotted series, by id.</summary>
        public Dictionary<string, ScatterPlot> Signals { get; } = new Dictionary<string, ScatterPlot>();

        public Dictionary<int, NsVerticalLine> VerticalCursors { get; } = new Dictionary<int, NsVerticalLine>();

        public Dictionary<int, NsHorizontalLine> HorizontalCursors { get; } = new Dictionary<int, NsHorizontalLine>();

        /// <summary>X where a cursor placed without a position goes when the series starts elsewhere than at its own X.</summary>
        protected virtual double FirstValueOffsetx => _xs.Length > 0 ? _xs[0] : 0;

        /// <summary>Fills _xs (OLE Automation dates) and _ys (first column) from a time history.</summary>
        protected void GetSignalPoints(TimeHistory th)
        {
            _xs = th.Timestamps.Select(t => t.ToOADate()).ToArray();
            _ys = th.Values.Select(v => v.Length > 0 ? v[0] : double.NaN).ToArray();
        }

        /// <summary>
        /// Takes the time and level ranges of a time history and, unless preserveZoom, shows them.
        /// </summary>
        protected void SetAxisLimits(TimeHistory th, bool preserveZoom)
        {
            if (th.Count == 0)
                return;
            _minX = th.Timestamps[0].ToOADate();
            _maxX = th.Timestamps[^1].ToOADate();
            var values = th.Values.Where(v => v.Length > 0 && !double.IsNaN(v[0])).Select(v => v[0]).ToList();
            if (values.Count > 0)
            {
                _minY = values.Min();
                _maxY = values.Max();
            }
            if (!preserveZoom)
                PlotCtl.SetAxisLimits(_minX, _maxX, _minY, _maxY);
        }

        /// <summary>Shows the time window from min to max (OLE Automation dates).</summary>
        public void SpostaAreaVisibile(double min, double max)
        {
            if (max > min)
            {
                PlotCtl.SetAxisLimitsX(min, max);
                Control.Render(false);
            }
        }

        /// <summary>
        /// Applies the axis settings: the level range when it is not empty (not on a heat map, whose Y
        /// holds the bands) and, on a time plot, the width of the time window from its left edge. False without settings.
        /// </summary>
        public virtual bool SetAxis(AxisSettingsVM settings)
        {
            if (settings == null)
                return false;
            if (settings.RangeAmplitude.End > settings.RangeAmplitude.Start && double.IsNaN(_minZ))
                PlotCtl.SetAxisLimitsY(settings.RangeAmplitude.Start, settings.RangeAmplitude.End);
            if (settings.ShowTimeAxis && settings.SizeTempo is TimeSpan span && span > TimeSpan.Zero)
            {
                var xMin = PlotCtl.GetAxisLimits().XMin;
                PlotCtl.SetAxisLimitsX(xMin, DateTime.FromOADate(xMin).Add(span).ToOADate());
            }
            Control.Render(false);
            return true;
        }

        public virtual void SetAxisX(Intervallo<double> intervallo)
        {
            PlotCtl.SetAxisLimitsX(intervallo.Start, intervallo.End);
            Control.Render(false);
        }

        public virtual void SetAxisY(Intervallo<double> intervallo)
        {
            SetAxisY(intervallo.Start, intervallo.End);
        }

        public void SetAxisY(double start, double end)
        {
            PlotCtl.SetAxisLimitsY(start, end);
            Control.Render(false);
        }

        public virtual void Refresh()
        {
            Control.Render(false);
        }

        /// <summary>Keeps the unit of the series redrawn; the plots that draw it replace its points.</summary>
        public virtual void RefreshTimeHistory(string id, TimeHistory newTh, UnitàDiMisura um, bool render = true)
        {
            _unitàDiMisura = um;
        }

        /// <summary>A plot with no audio cursor has no cursor to move.</summary>
        public virtual void SynchAudioCursor(DateTime position)
        {
        }

        /// <summary>Takes the highlighted zone of id (every one when null) off the plot.</summary>
        public virtual void ClearHighlight(string? id = null, bool maschere = false)
        {
            foreach (var key in _evidenziazioni.Keys.Where(k => id == null || k == id).ToList())
            {
                foreach (var p in _evidenziazioni[key])
                    PlotCtl.Remove(p);
                _evidenziazioni.Remove(key);
            }
            Control.Render(false);
        }

        /// <summary>The plot as an image, of width x height pixels when both are given (else of the control's size).</summary>
        public Bitmap GetCurrentBitmap(double width = 0, double height = 0)
        {
            if (width > 0 && height > 0)
                PlotCtl.Resize((float)width, (float)height);
            return PlotCtl.GetBitmap();
        }

        /// <summary>Shows (true) or takes away the legend of the series.</summary>
        protected virtual void ShowLegend(bool showLegend)
        {
            _legend = PlotCtl.Legend(showLegend);
        }

        /// <summary>The legend of the series, once shown.</summary>
        protected ScottPlot.Renderable.Legend _legend;

        /// <summary>
        /// Shows (show) or takes away vertical cursor id (a new id when -1) at objInitialPosition
        /// (a number or a date; the default position when null); returns its id.
        /// </summary>
        protected virtual int ViewVerticalCursor(bool show, int id = -1, object objInitialPosition = null, Color? color = null, bool enableDrag = true)
        {
            if (id == -1)
                id = VerticalCursors.Count == 0 ? 0 : VerticalCursors.Keys.Max() + 1;
            if (VerticalCursors.TryGetValue(id, out var esistente))
            {
                PlotCtl.Remove(esistente.Line);
                VerticalCursors.Remove(id);
            }
            if (show)
            {
                var line = PlotCtl.AddVerticalLine(GetVCursorDefPositionX(objInitialPosition), color ?? Color.Black);
                var cursor = new NsVerticalLine(line, id, this) { DragEnabled = enableDrag, PositionLabel = true };
                line.Dragged += (s, e) => VLineDraggedDopoRitardo(id);
                VerticalCursors.Add(id, cursor);
            }
            Control.Render(false);
            return id;
        }

        /// <summary>X of a new vertical cursor: the position given, else the middle of the X axis.</summary>
        protected virtual double GetVCursorDefPositionX(object objInitialPosition)
        {
            return objInitialPosition switch
            {
                double d => d,
                DateTime dt => dt.ToOADate(),
                _ => PlotCtl.XAxis.Dims.IsNan ? FirstValueOffsetx : PlotCtl.XAxis.Dims.Center,
            };
        }

        /// <summary>Y of a new horizontal cursor: the position given, else the middle of the Y axis.</summary>
        protected virtual double GetHCursorDefPositionY(double? initialPosition)
        {
            return initialPosition ?? (PlotCtl.YAxis.Dims.IsNan ? 0 : PlotCtl.YAxis.Dims.Center);
        }

        /// <summary>Shows the cursors when they are hidden and hides them when they are shown.</summary>
        protected void ShowHideCursor()
        {
            var show = !VerticalCursors.Values.Concat<NsLineBase>(HorizontalCursors.Values).Any(c => c.IsVisible);
            foreach (var c in VerticalCursors.Values.Concat<NsLineBase>(HorizontalCursors.Values))
                c.IsVisible = show;
            Control.Render(false);
        }

        /// <summary>Puts vertical cursor key at x.</summary>
        protected void PosizionaCursoreVerticale(int key, double x)
        {
            if (VerticalCursors.TryGetValue(key, out var cursor))
            {
                cursor.X = x;
                Control.Render(false);
            }
        }

        /// <summary>Puts cursor key at x (y for a horizontal one; x -1: a vertical one where the cursor tab holds it); drag acts as if the user had dragged it there.</summary>
        public virtual void PosizonaCursore(int key, double x, bool vertical, string plotIndex = "", bool drag = false, bool isModified = true, string? vistaId = null)
        {
            if (vertical && VerticalCursors.TryGetValue(key, out var v))
            {
                v.X = x == -1 ? _mainVM?.TabCursori?.Cursori.FirstOrDefault(c => c.Id == key && c.Type != CursorType.Orizzontale)?.PositionXD ?? v.X : x;
                if (drag)
                    VLineDragged(key, isModified, vistaId);
            }
            else if (!vertical && HorizontalCursors.TryGetValue(key, out var h))
            {
                ((HLine)h.Line).Y = x;
                if (drag)
                    HLineDragged(key);
            }
            Control.Render(false);
        }

        /// <summary>The points of every series nearest to the X of vertical cursor key.</summary>
        protected virtual List<GraphicPoint> GetPointNearestX(int key, out int pointPrecisionX)
        {
            pointPrecisionX = 0;
            var points = new List<GraphicPoint>();
            if (VerticalCursors.TryGetValue(key, out var cursor))
            {
                foreach (var signal in Signals.Where(s => s.Value.Xs?.Length > 0))
                {
                    var p = signal.Value.GetPointNearestX(cursor.X);
                    points.Add(new GraphicPoint(p.x, p.y, p.index, signal.Value.Label ?? signal.Key));
                }
            }
            return points;
        }

        /// <summary>Hands the values under the dragged vertical cursor to the plot commands (with its date on a time history) and shows them.</summary>
        protected virtual void VLineDragged(int key, bool isModified = true, string? vistaId = null)
        {
            var points = GetPointNearestX(key, out var precision);
            if (points.Count > 0)
            {
                _mainVM?.ComandiGrafici.SetVCursorPosition(points, precision, true, key, isModified, isDate: this is ScottPlotMisura, plot: _mainVM.Plot);
                ViewInfo(key, (points[precision].pointX, points[precision].pointY), true);
            }
        }

        /// <summary>Hands the value under the dragged horizontal cursor to the plot commands.</summary>
        protected virtual void HLineDragged(int key)
        {
            if (HorizontalCursors.TryGetValue(key, out var cursor))
                _mainVM?.ComandiGrafici.SetHCursorPosition(0, ((HLine)cursor.Line).Y, false, key);
        }

        /// <summary>Shows, beside cursor key, the text of the point p.</summary>
        public virtual void ViewInfo(int key, (double, double) p, bool vertical)
        {
            if (_tooltips.TryGetValue(key, out var old))
                PlotCtl.Remove(old);
            _tooltips[key] = PlotCtl.AddTooltip(CursorPositionFormatter(vertical ? $"V{key}" : $"H{key}", vertical, vertical ? p.Item1 : p.Item2) + Environment.NewLine + p.Item2.ToString("N1"), p.Item1, p.Item2);
            Control.Render(false);
        }

        #region IPlotter

        /// <summary>
        /// Draws time history th as series id (parameter is its name in the legend) and places
        /// cursori on it (X are OLE Automation dates), in place of an earlier series id. clear takes away what was drawn before;
        /// preserveZoom keeps the limits shown. Returns the index of the sample nearest to
        /// the first cursor (-1 without cursors) and the series' colour.
        /// </summary>
        public virtual (int, Color?) TimeHistory(TimeHistory th, string id, string parameter, List<Cursor> cursori, double sampleFreq, UnitàDiMisura um, bool clear = true, Color? misuraColor = null, string bandLabelY = null, int lineWeight = 1, string bandLabelX = null, bool showPuntiValore = false, bool preserveZoom = false, bool offsetZero = true, bool cursorSemiWidth = false)
        {
            if (clear)
            {
                PlotCtl.Clear();
                Signals.Clear();
                VerticalCursors.Clear();
                HorizontalCursors.Clear();
                _tooltips.Clear();
                _evidenziazioni.Clear();
                _punti.Clear();
            }
            _unitàDiMisura = um;
            GetSignalPoints(th);
            if (!_signalsColor.TryGetValue(id, out var color) || misuraColor != null)
            {
                color = misuraColor ?? _colorManagerPlot.NextColour();
                _signalsColor[id] = color;
            }
            if (Signals.TryGetValue(id, out var prima))
                PlotCtl.Remove(prima);
            var signal = PlotCtl.AddScatterStep(_xs, _ys, color, lineWeight, parameter);
            Signals[id] = signal;
            PlotCtl.YAxis.Label(bandLabelY ?? um.ToString());
            if (bandLabelX != null)
                PlotCtl.XAxis.Label(bandLabelX);
            SetAxisLimits(th, true);
            if (!preserveZoom && _xs.Length > 0)
                PlotCtl.SetAxisLimits(_minX, _maxX, _minY, _maxY);
            if (showPuntiValore)
                ShowPoints(true);
            var nearest = -1;
            foreach (var c in cursori ?? new List<Cursor>())
            {
                AddCursor(c);
                if (cursorSemiWidth && _xs.Length > 1 && VerticalCursors.TryGetValue(c.Id, out var v))
                    v.X += (_xs[1] - _xs[0]) / 2;
                if (nearest == -1 && VerticalCursors.TryGetValue(c.Id, out var primo) && _xs.Length > 0)
                    nearest = Array.IndexOf(_xs, GetPointNearestX(primo.X));
            }
            Control.Render(false);
            return (nearest, color);
        }

        /// <summary>Shows on X the range of another plot's axis (the plots of one measurement move together).</summary>
        public virtual void AxesChanged(ScottPlot.Renderable.Axis yAxis, ScottPlot.Renderable.AxisDimensions xAxisDim = null)
        {
            var dims = xAxisDim ?? yAxis.Dims;
            if (!dims.IsNan)
            {
                PlotCtl.SetAxisLimitsX(dims.Min, dims.Max);
                Control.Render(false);
            }
        }

        /// <summary>Puts cursor key of this type at newPos.</summary>
        public virtual void CursorAlign(int key, CursorType type, double newPos, bool isModified = true)
        {
            PosizonaCursore(key, newPos, type != CursorType.Orizzontale, isModified: isModified);
        }

        /// <summary>Range of the values of the series drawn last.</summary>
        public Intervallo<double> RangeValori => new Intervallo<double> { Start = _minY, End = _maxY };

        /// <summary>The plot's tab became active: the plot is drawn again.</summary>
        public void TabAttivo()
        {
            Refresh();
        }

        /// <summary>Draws series id again from newTh on the linear or logarithmic level scale.</summary>
        public void ChangeScale(string id, TimeHistory newTh, ScalaGrafica scalaGrafica)
        {
            _scalaGrafica = scalaGrafica;
            if (Signals.TryGetValue(id, out var signal))
            {
                GetSignalPoints(newTh);
                signal.Ys = _ys;
                if (scalaGrafica == ScalaGrafica.Logaritmica)
                    ToLogScale(signal);
                else
                    PlotCtl.YAxis.TickLabelFormat(y => y.ToString("N1"));
                PlotCtl.AxisAutoY();
                Control.Render(false);
            }
        }

        /// <summary>Puts the series' levels on a logarithmic axis: log10 of each, labelled with the level.</summary>
        protected void ToLogScale(ScatterPlot signal)
        {
            signal.Ys = signal.Ys.Select(y => y > 0 ? Math.Log10(y) : double.NaN).ToArray();
            LogScaleFormat(signal.Ys);
        }

        /// <summary>Labels the ticks of a logarithmic level axis with the levels (10 to the tick).</summary>
        protected virtual void LogScaleFormat(double[] ys)
        {
            PlotCtl.YAxis.TickLabelFormat(y => Math.Pow(10, y).ToString("N1"));
        }

        /// <summary>X of the sample nearest to point (point itself without samples).</summary>
        public double GetPointNearestX(double point)
        {
            return _xs.Length == 0 ? point : _xs.MinBy(x => Math.Abs(x - point));
        }

        /// <summary>
        /// Draws series id again from newTh; returns its lowest and highest level, its energy mean
        /// (10 log10 of the mean of 10^(L/10)) and its highest level.
        /// </summary>
        public (double MinMax, double Max, double Fonometrica, double Lamax) RedrawTimeHistory(string id, TimeHistory newTh, string parameter, double sampleFreq, UnitàDiMisura um, bool showPuntiValore = false, bool preserveZoom = false, bool offsetZero = true)
        {
            var color = _signalsColor.TryGetValue(id, out var c) ? c : (Color?)null;
            if (Signals.TryGetValue(id, out var old))
            {
                PlotCtl.Remove(old);
                Signals.Remove(id);
            }
            TimeHistory(newTh, id, parameter, null, sampleFreq, um, false, color, null, 1, null, showPuntiValore, preserveZoom, offsetZero);
            var valori = _ys.Where(y => !double.IsNaN(y)).ToList();
            if (valori.Count == 0)
                return (double.NaN, double.NaN, double.NaN, double.NaN);
            var fonometrica = 10 * Math.Log10(valori.Average(l => Math.Pow(10, l / 10)));
            return (valori.Min(), valori.Max(), fonometrica, valori.Max());
        }

        /// <summary>Hides the cursors shown and gives their keys, to show them again with RestoreCursoreHidden.</summary>
        public void HideAllCursors(out List<int> vcursors, out List<int> hcursors)
        {
            vcursors = VerticalCursors.Where(c => c.Value.IsVisible).Select(c => c.Key).ToList();
            hcursors = HorizontalCursors.Where(c => c.Value.IsVisible).Select(c => c.Key).ToList();
            foreach (var k in vcursors)
                VerticalCursors[k].IsVisible = false;
            foreach (var k in hcursors)
                HorizontalCursors[k].IsVisible = false;
            Control.Render(false);
        }

        public void RestoreCursoreHidden(List<int> vcursors, List<int> hcursors)
        {
            foreach (var k in vcursors.Where(VerticalCursors.ContainsKey))
                VerticalCursors[k].IsVisible = true;
            foreach (var k in hcursors.Where(HorizontalCursors.ContainsKey))
                HorizontalCursors[k].IsVisible = true;
            Control.Render(false);
        }

        public void RemoveCursor(int key, bool vertical)
        {
            if (vertical && VerticalCursors.Remove(key, out var v))
                PlotCtl.Remove(v.Line);
            else if (!vertical && HorizontalCursors.Remove(key, out var h))
                PlotCtl.Remove(h.Line);
            Control.Render(false);
        }

        /// <summary>Marks (show) or unmarks every sample of the series drawn.</summary>
        public void ShowPoints(bool show)
        {
            foreach (var p in _punti)
                PlotCtl.Remove(p);
            _punti.Clear();
            if (show)
            {
                foreach (var signal in Signals.Values)
                {
                    for (var i = 0; i < signal.Xs.Length; i++)
                        _punti.Add(PlotCtl.AddMarkerDraggable(signal.Xs[i], signal.Ys[i], MarkerShape.openCircle, 5, signal.Color));
                }
            }
            Control.Render(false);
        }

        /// <summary>Places cursor c: a vertical one at its time, a horizontal one in the middle of the levels.</summary>
        public void AddCursor(Cursor c)
        {
            if (c.Type == CursorType.Orizzontale)
            {
                if (HorizontalCursors.Remove(c.Id, out var old))
                    PlotCtl.Remove(old.Line);
                var line = PlotCtl.AddHorizontalLine(GetHCursorDefPositionY(null), Color.Black);
                line.DragEnabled = true;
                line.Dragged += (s, e) => HLineDragged(c.Id);
                HorizontalCursors.Add(c.Id, new NsHorizontalLine(line, c.Id, this) { PositionLabel = true });
            }
            else
            {
                ViewVerticalCursor(true, c.Id, c.Position);
            }
        }

        /// <summary>Shows the intervals of source s as zones the user edits.</summary>
        public void SorgenteEdit(Sorgente s)
        {
            ClearHighlight(s.Id);
            _evidenziazioni[s.Id] = s.Intervalli.Select(i => (IPlottable)PlotCtl.AddHorizontalSpan(i.Start.ToOADate(), i.End.ToOADate())).ToList();
            Control.Render(false);
        }

        /// <summary>Highlights the intervals of source sorgente in its colour, in place of its earlier highlight (the other sources' stay).</summary>
        public virtual void HilightTimeHistory(NsSorgente sorgente, bool clear = true, bool spectral = false, bool enableDrag = true)
        {
            ClearHighlight(sorgente.Id);
            _evidenziazioni[sorgente.Id] = sorgente.Sorgente.Intervalli.Select(i => (IPlottable)PlotCtl.AddHorizontalSpan(i.Start.ToOADate(), i.End.ToOADate(), Color.FromArgb(80, sorgente.Color))).ToList();
            Control.Render(false);
        }

        /// <summary>Gives source sorgente a new colour and highlights it again in it.</summary>
        public void ChangeSourceColor(NsSorgente sorgente, Color color)
        {
            sorgente.Color = color;
            if (_evidenziazioni.ContainsKey(sorgente.Id))
                HilightTimeHistory(sorgente, false);
        }

        public (double Min, double Max) GetMinMaxX()
        {
            var limits = PlotCtl.GetDataLimits();
            return (limits.XMin, limits.XMax);
        }

        public (double Min, double Max) GetMinMaxY()
        {
            var limits = PlotCtl.GetDataLimits();
            return (limits.YMin, limits.YMax);
        }

        public (double Min, double Max) GetMinMaxZ()
        {
            return (_minZ, _maxZ);
        }

        /// <summary>The time window shown.</summary>
        public (DateTime Min, DateTime Max) GetCurrentMinMaxTime()
        {
            var limits = PlotCtl.GetAxisLimits();
            return (DateTime.FromOADate(limits.XMin), DateTime.FromOADate(limits.XMax));
        }

        /// <summary>The level range shown.</summary>
        public (double Min, double Max) GetCurrentMinMaxAmplitude()
        {
            var limits = PlotCtl.GetAxisLimits();
            return (limits.YMin, limits.YMax);
        }

        /// <summary>The frequency range shown (Hz) on a log10 frequency axis.</summary>
        public (double Min, double Max) GetCurrentMinMaxFrequency()
        {
            var limits = PlotCtl.GetAxisLimits();
            return (Math.Pow(10, limits.XMin), Math.Pow(10, limits.XMax));
        }

        #endregion

        protected virtual void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Control.Render(false);
        }

        /// <summary>At the end of a drag the plot is drawn again at its new limits.</summary>
        protected virtual void OmMouseUp(object sender, MouseButtonEventArgs e)
        {
            Control.Render(false);
        }
    }
}
