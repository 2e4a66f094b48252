/*
 * Draws frequency spectra as step plots on a ScottPlot control, keeps a draggable vertical
 * frequency cursor and a horizontal level cursor on them, and passes cursor moves to the main view
 * model. DrawSpectrals clears the plot if asked, draws each SpectreValue through
 * DrawSingoloSpettro, then locks the axes, adds cursors and refreshes the X ticks once the control
 * has a width. A vertical cursor drag goes through VLineDragged, which reads the band values under
 * the cursor from _ys2 and tells the cursor tab to synchronise. The cursor tab's
 * SincronizzaCursori event then calls SetCursorPosition on each subscribed plot. Cursor ids carry
 * the plot level as an offset in steps of 100, which GetTypeId, GetTypeIdRev and GetCursorLevel
 * convert both ways.
 */
namespace MiriLia.NsModules.NsIsolation.View.ScottPlott;

using MiriLia.Modules.Plotter;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.View;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WpfPlot = ScottPlot.WpfPlot;


public abstract partial class ScottPlotSpectralBase : ScottPlotBase, IDisposable {
    #region Constants

    /// <summary>
    /// Each level owns a block of 100 cursor ids starting at its offset, so id 305 is cursor 5 of
    /// the Ricevente level.
    /// </summary>
    public const int OFFSET_INSIEME_IDX = 100;

    public const int OFFSET_SORGENTE_IDX = 200;

    public const int OFFSET_RICEVENTE_IDX = 300;

    public const int OFFSET_FONDO_IDX = 400;

    public const int OFFSET_REVERBERATIONGLOBALS_IDX = 500;

    public const int OFFSET_REVERBERATIONAVERAGE_IDX = 600;

    public const int OFFSET_REVERBERATIONDETAIL_IDX = 700;

    /// <summary>
    /// Static, so a drag in progress blocks VLineDragged in every instance of every derived plot,
    /// not only this one.
    /// </summary>
    protected static bool _onCursorDragged;

    #endregion

    #region Properties

    /// <summary>
    /// Stays NaN until the background loop in DrawSpectrals reads a real ActualWidth from the
    /// control.
    /// </summary>
    protected double _controlWidth = Double.NaN;

    protected IsolationCursoriTabVM _cursorTab;

    protected SpectralVMBase _spectralVM;

    protected ScatterPlot _spettro;

    /// <summary>
    /// Drawn scatter plots keyed by SpectreValue.Id; drawing a value with an Id already present
    /// replaces the stored entry.
    /// </summary>
    protected Dictionary<string, ScatterPlot> _spettri = new();

    protected List<SpectreValue> _spectreValues = new();

    /// <summary>
    /// Elenco dei cursori di frequenza
    /// </summary>
    protected List<NsCursor> _cursors = new();

    protected Dictionary<LevelsPlotEnum, Color> _coloriSpettri = new() { { LevelsPlotEnum.None, Color.Blue }, { LevelsPlotEnum.Sorgente, Color.Red }, { LevelsPlotEnum.Ricevente, Color.Blue }, { LevelsPlotEnum.Fondo, Color.Gray }, { LevelsPlotEnum.DiffRiceventeFondo, Color.LightSlateGray }, { LevelsPlotEnum.ReverberationGlobals, Color.Blue }, { LevelsPlotEnum.ReverberationAverage, Color.Red }, { LevelsPlotEnum.ReverberationDetail, Color.Green }, { LevelsPlotEnum.Measurement, Color.Blue } };

    protected Color[] _coloriSpettriDetail = new Color[] { Color.Yellow, Color.Green, Color.Orange, Color.Purple, Color.Cyan, Color.Magenta, Color.Pink, Color.Black, Color.Lime, Color.Teal, Color.Olive, Color.Maroon, Color.Navy, Color.Aqua, Color.Silver, Color.Gold };

    protected string _spettroMedioId = string.Empty;

    /// <summary>
    /// Series values keyed by type id; GetPointNearestX reads the first array of each entry,
    /// indexed by band.
    /// </summary>
    protected Dictionary<int, List<double[]>> _ys2 = new();

    /// <summary>
    /// Set true by SetTabAttivo and false by Dispose.
    /// </summary>
    protected bool _isTabAttivo;

    #endregion

    #region Constructors

    public ScottPlotSpectralBase(WpfPlot control, MainWindowViewModel mainVM)
        : base(control, mainVM) {
        // The plot follows cursor synchronisation only when the main view model's cursor tab is
        // the isolation kind; otherwise _cursorTab stays null and no handler is added.
        if (mainVM.TabCursori is IsolationCursoriTabVM tabCursori) {
            _cursorTab = tabCursori;
            AddSetCursorPositionDelegate();
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Dispose marks the tab inactive and unsubscribes from SincronizzaCursori.
    /// </summary>
    public void Dispose() {
        _isTabAttivo = false;
        if (_cursorTab != null) {
            _cursorTab.SincronizzaCursori -= SetCursorPosition;
        }
    }

    public void SetTabAttivo() {
        _isTabAttivo = true;
        // A tab active again follows the cursors again, once.
        if (_cursorTab != null) {
            // Removing the handler before adding it keeps it subscribed once, so repeated
            // activations do not run SetCursorPosition several times per event.
            _cursorTab.SincronizzaCursori -= SetCursorPosition;
        }
        AddSetCursorPositionDelegate();
    }

    public void AddSetCursorPositionDelegate() {
        if (_cursorTab != null) {
            _cursorTab.SincronizzaCursori += SetCursorPosition;
        }
    }

    /// <summary>
    /// Draw the spectral plot.
    /// </summary>
    /// <param name="values">The values.</param>
    /// <param name="clear">if set to <c>true</c> [clear].</param>
    /// <param name="isMedium">if set to <c>true</c> [is medium].</param>
    public virtual void DrawSpectrals(IEnumerable<SpectreValue> values, IEnumerable<NsCursor>? cursori, bool clear = true, bool isMedium = true) {
        // Errors are logged and rethrown to the caller, unlike DrawSingoloSpettro, which only logs
        // them.
        try {
            if (clear) {
                Clear();
            }

            // An empty values sequence leaves the plot untouched apart from the optional Clear.
            if (values.Count() > 0) {
                // Union adds the new values to those already kept and drops duplicates by
                // equality.
                _spectreValues = _spectreValues.Union(values).ToList();

                // Y limits are unlocked while the spectra are drawn so AxisAutoY in
                // DrawSingoloSpettro can rescale them, then locked again after the loop.
                PlotCtl.YAxis.LockLimits(false);

                if (cursori != null) {
                    // Keeps copies of the given cursors built from their Internal data, not the
                    // caller's instances.
                    _cursors = new List<NsCursor>(cursori.Select(c => new NsCursor(c.Internal, _mainVM, false)));
                }

                foreach (SpectreValue val in values) {
                    if (val.Id == LevelsPlotEnum.DiffRiceventeFondo.ToString()) {
                        val.LineWidth = 1;
                    }

                    DrawSingoloSpettro(val, isMedium: isMedium);
                }

                // The X boundary is fixed to the range reached after drawing, so panning cannot go
                // past the drawn bands.
                PlotCtl.XAxis.SetBoundary(PlotCtl.XAxis.Dims.Min, PlotCtl.XAxis.Dims.Max);
                PlotCtl.YAxis.LockLimits(true);

                if (cursori != null && cursori.Any()) {
                    AddCursors(cursori);
                }

                // When no vertical cursor was added from the given cursors, a default vertical and
                // horizontal pair is created.
                if (!VerticalCursors.Any()) {
                    AddVerticalCursor();
                    AddHorizontalCursor();
                }

                Control.Render(skipIfCurrentlyRendering: false);

                // Aggiorno le tacche quando la finestra e' definitivamente di dimensioni fisse
                Task.Run(() => {
                    // Polls every 10 ms on a worker thread, reading ActualWidth through the
                    // dispatcher, until the control reports a width; the ticks are then rebuilt on
                    // the UI thread with that width.
                    while (double.IsNaN(_controlWidth)) {
                        Application.Current!.Dispatcher.Invoke(() => _controlWidth = Control.ActualWidth);
                        Thread.Sleep(10);
                    }

                    return;
                })
                .ContinueWith(t => Application.Current!.Dispatcher.BeginInvoke(() => RefreshTicks(Control.ActualWidth)));
            }
        }
        catch (Exception ex) {
            BaseLogged.log.Error(ex);
            throw;
        }
    }

    /// <summary>
    /// Adds a vertical cursor on the spectral plot.
    /// </summary>
    public virtual void AddVerticalCursor() {
        // The X axis is in log10 of frequency, so the cursor is placed at log10 of the building's
        // low frequency band; for 50 Hz that is about 1.699.
        double fw = GetBarWidth();
        if (!double.IsNaN(PlotCtl.XAxis.Dims.Min)) {
            IsolationMainVM? iMainVM = _mainVM as IsolationMainVM;
            if (iMainVM != null) {
                if (iMainVM.CurrentProject?.Building != null) {
                    // Per lo spettro dei livelli il cursore ha come riferimento la bandaLog
                    double xpos = Math.Log10(iMainVM.CurrentProject.Building.LowFrequencyBand);

                    // If that band lies left of the axis minimum, the cursor goes half a bar right
                    // of the minimum, but not left of the first band's centre, which is _xs[0]
                    // plus half a bar.
                    if (PlotCtl.XAxis.Dims.Min > xpos) {
                        xpos = PlotCtl.XAxis.Dims.Min + (fw / 2);
                        if (_xs?.Length > 0 && xpos < _xs[0] + (fw / 2)) {
                            xpos = _xs[0] + (fw / 2);
                        }
                    }

                    AddVerticalCursor(iMainVM, xpos);
                }
            }
        }
    }

    /// <summary>
    /// Adds a horizontal cursor on the spectral plot.
    /// </summary>
    public virtual void AddHorizontalCursor() {
        if (!double.IsNaN(PlotCtl.YAxis.Dims.Max) && !double.IsNaN(PlotCtl.YAxis.Dims.Min)) {
            // Starts at the middle of the Y range; for limits 20 and 80 the line sits at 50.
            double ymedio = PlotCtl.YAxis.Dims.Min + (PlotCtl.YAxis.Dims.Max - PlotCtl.YAxis.Dims.Min) / 2;

            HLine hLine = PlotCtl.AddHorizontalLine(ymedio, default, 1, LineStyle.Solid);
            hLine.DragEnabled = true;
            // The horizontal cursor always uses key 0.
            HorizontalCursors.Add(0, new NsHorizontalLine(hLine, 0, this));
        }
    }

    /// <summary>
    /// Gets the cursor key.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="level">The level.</param>
    /// <returns></returns>
    public static int GetCursorKey(int id, LevelsPlotEnum level) {
        // Removes the level's offset from a cursor id, e.g. 305 with Ricevente gives 5; levels
        // with no case here return the id unchanged.
        int ret = level switch {
            LevelsPlotEnum.Insieme => id - OFFSET_INSIEME_IDX,
            LevelsPlotEnum.Sorgente => id - OFFSET_SORGENTE_IDX,
            LevelsPlotEnum.Ricevente => id - OFFSET_RICEVENTE_IDX,
            LevelsPlotEnum.Fondo => id - OFFSET_FONDO_IDX,
            _ => id,
        };

        return ret;
    }

    /// <summary>
    /// Gets the cursor key.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="level">The level.</param>
    /// <returns></returns>
    public static int GetCursorKeyRev(int id, LevelsPlotEnum level) {
        // Inverse of GetCursorKey: 5 with Ricevente gives 305.
        int ret = level switch {
            LevelsPlotEnum.Insieme => id + OFFSET_INSIEME_IDX,
            LevelsPlotEnum.Sorgente => id + OFFSET_SORGENTE_IDX,
            LevelsPlotEnum.Ricevente => id + OFFSET_RICEVENTE_IDX,
            LevelsPlotEnum.Fondo => id + OFFSET_FONDO_IDX,
            _ => id,
        };

        return ret;
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// Clears the plot.
    /// </summary>
    protected virtual void Clear() {
        PlotCtl.Clear();

        VerticalCursors.Clear();
        HorizontalCursors.Clear();

        // _ys2 and _spettri are emptied together with the plot, so no stale series is read by
        // GetPointNearestX or moved by DrawSingoloSpettro.
        _ys2.Clear();
        _spettri.Clear();
    }

    /// <summary>
    /// Draws the spectrum.
    /// </summary>
    /// <param name="val">The value.</param>
    /// <param name="lineStyle">The line style.</param>
    /// <param name="isMedium">if set to <c>true</c> [is medium].</param>
    protected virtual void DrawSingoloSpettro(SpectreValue val, LineStyle lineStyle = LineStyle.Solid, bool isMedium = true) {
        try {
            if (_spectralVM != null) {
                double barWidth = GetBarWidth();
                // Each band centre is shifted left by half a bar to become the left edge of its
                // step; one more edge is appended, so n bands give n+1 edges. For bands 2, 2.1 and
                // 2.2 the bar is (0.2/3)*1.025, about 0.0683, giving edges about 1.966, 2.066,
                // 2.166 and 2.234.
                _xs = [.. _spectralVM.Log10BandsFiltered?.Select(b => b - (barWidth / 2)).ToList() ?? []];
                _xs = [.. _xs, _xs.LastOrDefault() + barWidth];

                // Scarto i valori nulli
                List<double> ysFiltered = val.Values.Values.ToList();
                ysFiltered = RemoveNan(ysFiltered);
                // The last value is repeated so the n+1 Y points match the n+1 X edges and the
                // final step covers the last band.
                ysFiltered.Add(ysFiltered.LastOrDefault());

                _ys = ysFiltered.ToArray();
                float linewidth = val.LineWidth;

                // Black counts as no colour set, and a colour is then picked by level type and by
                // whether this is the average.
                if (val.Color == Color.Black) {
                    val.Color = GetColor(val.Type, isMedium);
                }

                // An opacity below 255 is applied as the alpha channel of the chosen colour.
                val.Color = val.Opacity == 255 ? val.Color : Color.FromArgb(val.Opacity, val.Color.R, val.Color.G, val.Color.B);

                _spettro = PlotCtl.AddScatterStep(_xs, _ys, val.Color, lineWidth: linewidth, label: val.Header);

                // Controllo se e' il medio, in questo caso lo salvo per poterlo riportare indietro nello stack delle draw,
                // in alternativa controllo che il medio non sia nullo e lo porto indietro nello stack
                if (isMedium) {
                    // The average spectrum's id is kept so spectra drawn later can push it back.
                    _spettroMedioId = val.Id;
                }
                else if (!string.IsNullOrEmpty(_spettroMedioId) && _spettri.TryGetValue(_spettroMedioId, out ScatterPlot? spettroMedio)) {
                    // MoveFirst puts the average at the start of the draw order, so the detail
                    // spectra drawn after it are painted over it.
                    PlotCtl.MoveFirst(spettroMedio);
                }

                _spettro.LineStyle = lineStyle;

                if (_spettri.ContainsKey(val.Id)) {
                    _spettri.Remove(val.Id);
                }

                _spettri.Add(val.Id, _spettro);

                // Rescales Y to fit every spectrum drawn so far.
                PlotCtl.AxisAutoY(xAxisIndex: 0);
                Control.Render();
            }
        }
        catch (Exception ex) {
            Log.Error(ex);
        }
    }

    /// <summary>
    /// Fills NaN entries in place and returns the same list: a NaN takes the previous value, and at
    /// the start the first later real value. For [NaN, NaN, 5, NaN, 7] the result is [5, 5, 5, 5,
    /// 7]; a list of only NaN becomes all zeros.
    /// </summary>
    protected List<double> RemoveNan(List<double> ys) {
        double lastvalue = 0;

        for (int i = 0; i < ys.Count; i++) {
            double currValue = ys[i];
            if (double.IsNaN(currValue)) {
                int firstNotNan = ys.FindIndex(i, y => !double.IsNaN(y));
                ys[i] = i > 0 && !double.IsNaN(ys[i - 1]) ? ys[i - 1] : firstNotNan >= 0 ? ys[firstNotNan] : lastvalue;
            }
            else {
                lastvalue = currValue;
            }
        }

        return ys;
    }

    /// <summary>
    /// Gets the color.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <param name="medium">The medium.</param>
    /// <returns></returns>
    protected virtual Color GetColor(LevelsPlotEnum type, bool medium) {
        BaseLogged.log.Debug("Begin");
        Color ret = Color.Blue;
        try {
            // A type missing from _coloriSpettri throws here; the error is logged and Blue is
            // returned.
            ret = _coloriSpettri[type];
            if (_spectralVM is LevelsPlotVM plotVM) {
                // Il -2 si riferisce alla riverberazione
                int countArr = plotVM.LevelPlotType == LevelsPlotEnum.Insieme ? (_spettri.Count - 2) > 0 ? _spettri.Count - 2 : _spettri.Count : _spettri.Count;
                // Detail spectra cycle through the 16 detail colours by the number of spectra
                // already drawn; the average keeps its level colour.
                int idx = medium ? 0 : (countArr) % 16;

                ret = medium ? _coloriSpettri[type] : _coloriSpettriDetail[idx];
            }
        }
        catch (Exception ex) {
            BaseLogged.log.Error(ex);
        }

        BaseLogged.log.Debug("End");
        return ret;
    }

    /// <summary>
    /// Adds the cursors.
    /// </summary>
    /// <param name="cursori">The cursori.</param>
    protected virtual void AddCursors(IEnumerable<NsCursor> cursori) {
        foreach (NsCursor c in cursori) {
            // Only frequency cursors of vertical type whose id has no line yet are added.
            if ((c.Internal is CursorFrequency cursore) && _spectralVM != null) {
                if (_mainVM is IsolationMainVM iMainVM && !VerticalCursors.ContainsKey(c.Id) && c.Type == CursorType.Vertical && _spectralVM != null) {
                    // The cursor's frequency must match an entry of Bands exactly; its index then
                    // picks the log10 position on the X axis.
                    int xs = _spectralVM.Bands.IndexOf(cursore.PositionXD);
                    if (xs != -1) {
                        // Con questa VM non gestisco la modifica delle bande analisi
                        if (_spectralVM.Log10Bands?.Length > xs) {
                            double pos = _spectralVM.Log10Bands[xs];
                            AddVerticalCursor(iMainVM, pos);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the axis X ticks :<see cref="AxisSettings"/>
    /// </summary>
    /// <remarks>this must be done using the spectral plot as the bounds of X</remarks>
    protected virtual void RefreshTicks(double size = -1) {
        // Ref => https://scottplot.net/cookbook/4.1/minor-ticks/#demo
        // Ref => https://scottplot.net/cookbook/4.1/snipped-axis-ticks/#demo
        ScottPlot.Drawing.Font yFont = PlotCtl.YAxis.GetSettings(true).Item2.TickLabelFont;
        // The X tick labels use the same font name and size as the Y tick labels so the view model
        // can measure them when choosing ticks.
        System.Drawing.Font labelfont = new(yFont.Name, yFont.Size);
        if (_spectralVM != null) {
            (double[] samplePositions, string[] sampleLabels) = _spectralVM.GetSampleTicksX(PlotCtl, labelfont, size);
            // Ticks are replaced, rotated by 45 degrees and the padding reset only when the view
            // model returns labels; the plot is rendered either way.
            if (sampleLabels.Length > 0) {
                PlotCtl.XAxis.ManualTickPositions(samplePositions, sampleLabels);

                // rotate labels
                PlotCtl.XAxis.TickLabelStyle(rotation: 45);
                PlotCtl.XAxis.Dims.SetPadding(0, 0);
                PlotCtl.Layout(bottom: 0, top: 0, padding: 5);
            }

            Control.Render(skipIfCurrentlyRendering: false);
        }
    }

    /// <summary>
    /// Gets the width of the bar.
    /// </summary>
    /// <returns></returns>
    protected virtual double GetBarWidth() {
        double barWidth = 0;

        // The bar width is the span of the filtered log10 bands divided by their count, enlarged
        // by 2.5%; with no bands it is 0.
        if (_spectralVM?.Log10Bands?.Length > 0) {
            int count = _spectralVM.Log10BandsFiltered.Length;
            barWidth = ((_spectralVM.Log10BandsFiltered.Max() - _spectralVM.Log10BandsFiltered.Min()) / count) * 1.025;
        }

        return barWidth;
    }

    protected abstract string GetParametroName(int type);

    /// <summary>
    /// Gets the name of the cursor.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="prefix">The prefix.</param>
    /// <returns></returns>
    protected virtual string GetCursorName(int id, string prefix = "V") {
        return $"{prefix}{id}";
    }

    /// <summary>
    /// Gets the type identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns></returns>
    protected virtual int GetTypeId(int id) {
        // Adds the offset of the current LevelsPlotVM level to the cursor id, e.g. 5 on
        // ReverberationAverage gives 605; any other view model leaves the id unchanged.
        int ret = ((_spectralVM as LevelsPlotVM)?.LevelPlotType) switch {
            LevelsPlotEnum.Insieme => id + OFFSET_INSIEME_IDX,
            LevelsPlotEnum.Sorgente => id + OFFSET_SORGENTE_IDX,
            LevelsPlotEnum.Ricevente => id + OFFSET_RICEVENTE_IDX,
            LevelsPlotEnum.Fondo => id + OFFSET_FONDO_IDX,
            LevelsPlotEnum.ReverberationGlobals => id + OFFSET_REVERBERATIONGLOBALS_IDX,
            LevelsPlotEnum.ReverberationAverage => id + OFFSET_REVERBERATIONAVERAGE_IDX,
            LevelsPlotEnum.ReverberationDetail => id + OFFSET_REVERBERATIONDETAIL_IDX,
            _ => id
        };

        return ret;
    }

    protected virtual int GetTypeIdRev(int id) {
        // Definizione degli offset
        int ret = id;

        // Removes the offset of the 100-wide block the id falls in, e.g. 650 gives 50; ids below
        // 100 or from 800 up are returned unchanged.
        if (id >= OFFSET_INSIEME_IDX) {
            if (id < OFFSET_SORGENTE_IDX) {
                ret = id - OFFSET_INSIEME_IDX;
            }
            else if (id < OFFSET_RICEVENTE_IDX) {
                ret = id - OFFSET_SORGENTE_IDX;
            }
            else if (id < OFFSET_FONDO_IDX) {
                ret = id - OFFSET_RICEVENTE_IDX;
            }
            else if (id < OFFSET_REVERBERATIONGLOBALS_IDX) {
                ret = id - OFFSET_FONDO_IDX;
            }
            else if (id < OFFSET_REVERBERATIONAVERAGE_IDX) {
                ret = id - OFFSET_REVERBERATIONGLOBALS_IDX;
            }
            else if (id < OFFSET_REVERBERATIONDETAIL_IDX) {
                ret = id - OFFSET_REVERBERATIONAVERAGE_IDX;
            }
            else if (id < OFFSET_REVERBERATIONDETAIL_IDX + 100) {
                ret = id - OFFSET_REVERBERATIONDETAIL_IDX;
            }
        }

        return ret;
    }

    protected virtual LevelsPlotEnum GetCursorLevel(int id) {
        LevelsPlotEnum ret = LevelsPlotEnum.None;

        // Ids below 200 map to Insieme, including those under 100; ids from 800 up give None.
        if (id < OFFSET_SORGENTE_IDX) {
            ret = LevelsPlotEnum.Insieme;
        }
        else if (id < OFFSET_RICEVENTE_IDX) {
            ret = LevelsPlotEnum.Sorgente;
        }
        else if (id < OFFSET_FONDO_IDX) {
            ret = LevelsPlotEnum.Ricevente;
        }
        else if (id < OFFSET_REVERBERATIONGLOBALS_IDX) {
            ret = LevelsPlotEnum.Fondo;
        }
        else if (id < OFFSET_REVERBERATIONAVERAGE_IDX) {
            ret = LevelsPlotEnum.ReverberationGlobals;
        }
        else if (id < OFFSET_REVERBERATIONDETAIL_IDX) {
            ret = LevelsPlotEnum.ReverberationAverage;
        }
        else if (id < OFFSET_REVERBERATIONDETAIL_IDX + 100) {
            ret = LevelsPlotEnum.ReverberationDetail;
        }

        return ret;
    }

    protected override void VLineDragged(int key, bool isModified = true, string? vistaId = null) {
        // The synchronisation below can move cursors on other plots and raise their drag handlers;
        // the flag stops those nested calls.
        if (_onCursorDragged) {
            return;
        }

        _onCursorDragged = true;
        try {
            int typeId = VLineDragged2(key, isModified);
            // The typed id, not the plain key, is sent so the cursor tab can tell which level the
            // cursor belongs to.
            _mainVM.TabCursori.SincronizzaCursoriVerticali(typeId);
        }
        catch (Exception ex) {
            BaseLogged.log.Error(ex);
        }

        _onCursorDragged = false;
    }

    protected int VLineDragged2(int key, bool isModified) {
        // pIndex is always 0 as set by GetPointNearestX, so the first series' point is used below.
        List<GraphicPoint> pointsDto = GetPointNearestX(key, out int pIndex);
        int typeId = GetTypeId(key);

        // With no points, because the cursor is missing or outside the bands, nothing is sent but
        // the typed id is still returned.
        if (pointsDto.Count > 0) {
            // La pertinenza del punto la mando come true a prescindere da tutto
            _mainVM.ComandiGrafici.SetVCursorPosition(pointsDto, pIndex, true, typeId, isModified);

            // Nel caso in cui i dati per il punto associato al cursore non siano elencati nell'area info procedo aggiungendo quelli che mancano.
            // Passo come 0 sulla Y perche' verra' presa dal punto associato al cursore e perche' il valore di riferimento e' la X del punto che 
            // viene usata dentro il metodo ViewInfo.
            ViewInfo(key, new(pointsDto[pIndex].pointX, 0), true);
        }

        return typeId;
    }

    protected override List<GraphicPoint> GetPointNearestX(int key, out int pointPrecisionX) {
        List<GraphicPoint> ret = [];
        pointPrecisionX = 0;

        if (VerticalCursors.ContainsKey(key) && _spectralVM != null) {
            double x = VerticalCursors[key].X;
            // The band index selects each series' value, while posX is the X reported in every
            // returned point.
            int xIndex = _spectralVM.GetBandFromPosition(x);
            double posX = _spectralVM.GetBandFromY(x);
            double val = 0d;
            if (xIndex >= 0) {
                // One point per entry of _ys2, named by the derived class through
                // GetParametroName.
                foreach (int type in _ys2.Keys) {
                    val = _ys2[type][0][xIndex];
                    string name = GetParametroName(type);
                    ret.Add(new GraphicPoint(posX, val, 0, name));
                }
            }
        }

        return ret;
    }

    #endregion

    #region Private methods

    protected void SetCursorPosition(NsCursor cursor, AnalisiVM analisiAttiva) {
        // Handles SincronizzaCursori: only vertical cursors count, and only when the active
        // analysis lists a plot with this view model's id. Each vertical line then sends its
        // current position again with isModified set to false.
        if (cursor.Type == CursorType.Vertical && _spectralVM != null && analisiAttiva.Levels.Plots.Any(p => p.Id == _spectralVM.Id)) {
            foreach (NsVerticalLine nsLine in VerticalCursors.Values) {
                VLineDragged2(nsLine.Id, false);
            }
        }
    }

    #endregion
}
