/*
 * Draws level spectra as bars on a ScottPlot chart whose X axis is log10 of frequency, for either
 * a spectral histogram view model or the levels plot of one type in the active partition.
 * Frequencies coming in from outside, such as axis ranges, cursor positions and info markers, are
 * turned into log10 here before the base class uses them. Stored cursors are mapped back through
 * the view model's Bands and Log10Bands lists. Flags around cursor placement, drawing and dragging
 * make nested calls of those methods do nothing. Vertical cursors made on the plot are also
 * registered in the isolation cursors tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MiriLia.NsUtility;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.NsIsolation.View.ScottPlott;
using ScottPlot;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.Db;
using MiriLia.Modules.Plotter;
using MiriLia.NsModules.NsIsolation.Model;

namespace MiriLia.NsModules.NsIsolation.View.ScottPlott;

public class ScottPlotSpectralHistogram : ScottPlotSpectralBase, IPlotterSpectralHistogram, IPlotterSpectralDecay, NsModules.ViewModel.IPlotter
{

    #region Properties

    /// <summary>
    /// Null when the main view model is not an IsolationMainVM, and then the cursor-tab steps below
    /// are skipped.
    /// </summary>
    private IsolationMainVM? _isolationMainVM => _mainVM as IsolationMainVM;

    #endregion

    #region Field
    /// <summary>
    /// Stays Measurement for plots built from a SpectralHistogramVM, so those never get horizontal
    /// cursors.
    /// </summary>
    private LevelsPlotEnum _levelType = LevelsPlotEnum.Measurement;
    /// <summary>
    /// Set while DrawSpectrals runs, so that a nested call returns at once.
    /// </summary>
    protected bool _onDrawSpectrals;
    #endregion

    #region Constructors
    public ScottPlotSpectralHistogram(WpfPlot plot, IsolationMainVM mainVM, NsModules.ViewModel.SpectralHistogramVM spectralVM) : base(plot, mainVM)
    {
        _spectralVM = spectralVM;
        plot.Loaded += new RoutedEventHandler(Plot_Loaded);
        plot.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Plot_IsVisibleChanged);
    }

    /// <summary>
    /// Takes the first levels plot of the requested type from the active partition; with no active
    /// partition, no view model is assigned here.
    /// </summary>
    public ScottPlotSpectralHistogram(WpfPlot plot, IsolationMainVM mainVM, LevelsPlotEnum type) : base(plot, mainVM)
    {
        if (mainVM.PartitionAttiva != null)
        {
            _spectralVM = mainVM.PartitionAttiva.Levels.Plots.FirstOrDefault(p => p.LevelPlotType == type);
        }

        plot.Loaded += new RoutedEventHandler(Plot_Loaded);
        plot.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Plot_IsVisibleChanged);
        _levelType = type;
    }

    #endregion

    #region Override Members

    public void HideSpectral(string spectralId)
    {
        if (_spettri.ContainsKey(spectralId))
        {
            _spettri[spectralId].IsVisible = false;
            Control.Render(false);
        }
    }

    public void SelectBand(int band)
    {
    }

    /// <summary>
    /// Converts the range to log10 to match the bar positions, so 20 to 20000 Hz becomes about 1.30
    /// to 4.30. A start of zero or less has no finite log10, so DrawSingoloSpettro calls this only
    /// when Start is positive.
    /// </summary>
    public override void SetAxisX(Intervallo<double> intervallo)
    {
        var logMin = (float)Math.Log10(intervallo.Start);
        var logMax = (float)Math.Log10(intervallo.End);
        PlotCtl.XAxis.LockLimits(false);
        PlotCtl.XAxis.Dims.SetAxis(logMin, logMax);
        PlotCtl.XAxis.LockLimits(true);
        Control.Render(false);
    }

    public override void SetAxisY(Intervallo<double> intervallo)
    {
        PlotCtl.YAxis.LockLimits(false);
        PlotCtl.YAxis.Dims.SetAxis((float)intervallo.Start, (float)intervallo.End);
        PlotCtl.YAxis.LockLimits(true);
        Control.Render(false);
    }

    /// <summary>
    /// Keeps the value from getting log10 twice: if the base call leads back into this override,
    /// the inner call is dropped.
    /// </summary>
    bool _onPosizionaCursore = false;
    public override void PosizonaCursore(int key, double x, bool vertical, string plotIndex = "", bool drag = false, bool isModified = true, string? vistaId = null)
    {
        if(!_onPosizionaCursore)
        {
            _onPosizionaCursore = true;
            var xLog = Math.Log10(x);
            base.PosizonaCursore(key, xLog, vertical, plotIndex, drag, isModified, vistaId);
            _onPosizionaCursore = false;
        }
        
    }

    /// <summary>
    /// Measurement plots get no horizontal cursor, and every other level type uses the base.
    /// </summary>
    public override void AddHorizontalCursor()
    {
        if (_levelType != LevelsPlotEnum.Measurement)
        {
            base.AddHorizontalCursor();
        }
    }

    #endregion

    #region scottplot controller

    /// <summary>
    /// Replaces the whole band list before setting the filter, so first and last are indexes into
    /// allBands.
    /// </summary>
    public void FiltraBande(int first, int last, double[] allBands)
    {
        if (_spectralVM != null)
        {
            _spectralVM.Bands = allBands.ToList();
            _spectralVM.SetFilterIndexes(first, last);
        }
    }

    /// <summary>
    /// The tuple is a local copy. Its X is moved into log space and its Y is pinned at 90% of the
    /// current Y maximum, so a top of 120 puts the label at 108, near the top of the chart whatever
    /// the cursor's value.
    /// </summary>
    public override void ViewInfo(int key, (double, double) p, bool vertical)
    {
        key = GetCursorKeyRev(key, _levelType);
        p.Item1 = Math.Log10(p.Item1);
        p.Item2 = PlotCtl.YAxis.Dims.Max * 0.9;
        base.ViewInfo(key, p, vertical);
        Control.Render(false);
    }

    #endregion

    #region Help Members

    /// <summary>
    /// Reads again from the active partition's levels table the measurement for each series already
    /// on the plot and redraws with clearing; series whose measurement is not found are left out.
    /// </summary>
    public override void Refresh()
    {
        if (_mainVM is IsolationMainVM isolation)
        {
            var valori = new List<SpectreValue>();
            foreach (var s in _spettri.Keys)
            {
                var val = isolation.PartitionAttiva?.Levels?.Table?.GetMisura(s);
                if (val != null)
                {
                    valori.Add(val);
                }
            }

            DrawSpectrals(valori, _cursors, true, true);
        }
    }

    public override void DrawSpectrals(IEnumerable<SpectreValue> values, IEnumerable<NsCursor> cursori, bool clear = true, bool isMedium = true)
    {
        if(!_onDrawSpectrals)
        {
            _onDrawSpectrals = true;
            var a = values.Count();

            base.DrawSpectrals(values, cursori, clear, isMedium);

            // Widens the X range by one bar width on each side so the outer bars are not cut off:
            // positions 1.3 to 4.3 with a width of 0.1 give an axis of 1.2 to 4.4.
            var barWidth = GetBarWidth();
            if (_xs?.Length > 0)
            {
                PlotCtl.XAxis.LockLimits(false);

                // Calcola il minimo e il massimo con un margine proporzionale
                var minX = _xs.Min() - barWidth;
                var maxX = _xs.Max() + barWidth;


                // Imposta l'asse x con il margine
                PlotCtl.XAxis.SetBoundary(minX, maxX);
                // Boundary and view get the same range before relocking, which keeps panning
                // within the bars.
                PlotCtl.XAxis.Dims.SetAxis(minX, maxX);
                PlotCtl.XAxis.LockLimits(true);
            }

            ShowLegend(true);

            Control.Render(false);

            _onDrawSpectrals = false;
        }
    }

    /// <summary>
    /// Takes any integer between the smallest and largest LevelsPlotEnum values, not only defined
    /// members, and returns an empty string outside that range.
    /// </summary>
    protected override string GetParametroName(int type)
    {
        string name = string.Empty;
        if (((int[])Enum.GetValues(typeof(LevelsPlotEnum))).Min() <= type && type <= ((int[])Enum.GetValues(typeof(LevelsPlotEnum))).Max())
        {
            name = LevelsAnalisiVM.GetPlotTypeName((LevelsPlotEnum)type);
        }
        return name;
    }

    /// <summary>
    /// With a levels plot view model the name is the plot type name, then an underscore, then the
    /// id; otherwise the prefix comes back unchanged.
    /// </summary>
    protected override string GetCursorName(int id, string prefix = "V")
    {
        string _prefix = prefix;
        if(_spectralVM is LevelsPlotVM levelsPlotVM)
        {
               _prefix = $"{LevelsAnalisiVM.GetPlotTypeName(levelsPlotVM.LevelPlotType)}_{id}";
        }
        return _prefix;
    }

    /// <summary>
    /// A cursor belongs to this plot when the level linked to its id equals this plot's levels
    /// type.
    /// </summary>
    private bool IsMyCursor(int cursorId)
    {
        var lvl = GetCursorLevel(cursorId);
        return lvl == (_spectralVM as LevelsPlotVM)?.LevelPlotType;
    }

    /// <summary>
    /// Here x is in log10 space. After the base creates the line, a frequency cursor built from the
    /// view model's bands is added to the isolation cursors tab under the same key.
    /// </summary>
    protected override (int, string) AddVerticalCursor(IsolationMainVM vm, double x)
    {
        var (id, key) = base.AddVerticalCursor(vm, x);

        if (_spectralVM is LevelsPlotVM || _spectralVM is NsModules.ViewModel.SpectralHistogramVM) 
        {

            // A SpectralHistogramVM has no level type, so Measurement is used. Partition and
            // source position ids take priority, with the view model's Omc used when there is no
            // active partition.
            var lt = (_spectralVM as LevelsPlotVM)?.LevelPlotType ?? LevelsPlotEnum.Measurement;
            var cloudId = vm?.PartitionAttiva?.Partition.Id ?? _spectralVM.Omc?.CloudLabel;
            var spectrumId = vm?.PartitionAttiva?.PosizioneSorgente?.Id ?? _spectralVM.Omc?.Id;

            var bandValue = _spectralVM.GetBandFromY(x);
            double frequenza;
            //se è troppo a sinistra, prende la prima banda disponibile
            if (bandValue <= 0)
            {
                // A band value of zero or less means the line is left of the first band. The first
                // filtered band is then used, or Bands[0] if there is no filtered list.
                frequenza = _spectralVM?.FilteredBands?.FirstOrDefault() ?? _spectralVM.Bands[0];
            }
            else
            {
                frequenza = bandValue;
            }
            var typeId = GetTypeId(id);
            _isolationMainVM?.IsolationCursoriTab?.AddCursor(new CursorFrequency(typeId, CursorType.Vertical, frequenza, -1, key, false), lt, _spectralVM.Bands, cloudId, spectrumId);
        }
        return (id, key);
    }

    /// <summary>
    /// Redraws stored vertical frequency cursors of this plot's level that have no line yet. Each
    /// stored frequency must equal an entry of Bands, and its position comes from the same index in
    /// Log10Bands.
    /// </summary>
    protected override void AddCursors(IEnumerable<NsCursor> cursori)
    {
        foreach (var c in cursori)
        {
            if (IsMyCursor(c.Id))
            {
                if (c.Internal is CursorFrequency cFreq)
                {
                    if (VerticalCursors.ContainsKey(c.Id) == false)
                    {
                        if (c.Type == CursorType.Vertical)
                        {
                            if (_isolationMainVM != null && _spectralVM != null)
                            {
                                // IndexOf tests exact double equality, so a frequency that differs
                                // from its band only by rounding is skipped.
                                var idx = _spectralVM.Bands.IndexOf(cFreq.PositionXD);
                                if (idx != -1)
                                {
                                    if (_spectralVM?.Log10Bands?.Length > idx)
                                    {
                                        var freq = _spectralVM.Log10Bands[idx];
                                        // This goes through the override above, which also calls
                                        // AddCursor on the cursors tab; VLineDragged then runs for
                                        // the cursor with isModified false.
                                        AddVerticalCursor(_isolationMainVM, freq);
                                        VLineDragged(c.Id, false);
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Disegna la serie (regime, rumore di fondo etc..) relativa alla vista attuale
    /// </summary>
    protected override void DrawSingoloSpettro(SpectreValue val, LineStyle lineStyle = LineStyle.Solid, bool isMedium = true)
    {
        // For a series already on the plot, a call with isMedium false only makes it visible again
        // and does not redraw it.
        if (_spettri.ContainsKey(val.Id))
        {
            if (!isMedium) 
            {
                _spettri[val.Id].IsVisible = true;
                Control.Render(false);
                return;
            } 
        }

        // DiffRiceventeFondo series are not drawn as bars here; HilightCriticalBands handles that
        // type.
        if (val.Type != LevelsPlotEnum.DiffRiceventeFondo)
        {
            base.DrawSingoloSpettro(val, lineStyle, isMedium);
            // Only the first Y array seen for each level type is kept in _ys2.
            if (!_ys2.ContainsKey((int)val.Type) && _ys != null)
            {
                _ys2.Add((int)val.Type, new List<double[]>() { _ys });
            }
            // The configured frequency and amplitude ranges are applied only when the frequency
            // start is positive, since SetAxisX takes its log10.
            if (_spectralVM?.MainVM?.CurrentProject?.Config?.AxisSettings.LevelsSettings.AscissaFrequenza.Start > 0)
            {
                SetAxisX(_spectralVM.MainVM.CurrentProject.Config.AxisSettings.LevelsSettings.AscissaFrequenza);
                SetAxisY(_spectralVM.MainVM.CurrentProject.Config.AxisSettings.LevelsSettings.AmpiezzadB);
            }
        }
    }

    /// <summary>
    /// For each band of a DiffRiceventeFondo series whose cell has a solid brush, shades the X
    /// range from that band's position to the next one in the brush colour at alpha 64 of 255. A
    /// band is shaded only when _xs has a position after it.
    /// </summary>
    protected void HilightCriticalBands(SpectreValue val)
    {
        for (int i = 0; i < val.Values.Keys.Count; i++)
        {
            var b = val.Values.Keys.ElementAt(i);
            if (val.Type == LevelsPlotEnum.DiffRiceventeFondo)
            {
                if (val.CellsBackground.GetValueOrDefault(b) is SolidColorBrush brush)
                {
                    if (_xs?.Length >= i + 2)
                    {
                        PlotCtl.AddHorizontalSpan(_xs[i], _xs[i + 1], System.Drawing.Color.FromArgb(64, brush.Color.R, brush.Color.G, brush.Color.B));
                        Control.Render(false);
                    }
                }
            }
        }
    }

    #endregion

    #region control events

    /// <summary>
    /// Ignores the position and lists the labels of all the cursor's Y positions, one per line.
    /// </summary>
    protected override string GetTextTooltip((double, double) position, NsCursor cursor)
    {
        return string.Join(Environment.NewLine, cursor.PositionsY.Select(a => a.Label));
    }

    /// <summary>
    /// Sets a white fill and black outline after the base has set up the legend, and only if a
    /// legend exists.
    /// </summary>
    protected override void ShowLegend(bool showLegend)
    {
        base.ShowLegend(showLegend);
        if(_legend != null)
        {
            _legend.FillColor = System.Drawing.Color.White;
            _legend.OutlineColor = System.Drawing.Color.Black;
        }
    }

    protected override void RefreshTicks(double width)
    {
        base.RefreshTicks(width);
        //Letto su github di scot: i tick evidenziati possono essere aggiunti solo dopo aver chiamato Control.Render quindi le righe di codice del base.Refresh Ticks
        //solo quando la finestra viene ridimensionata
    }

    /// <summary>
    /// Ticks are computed from the control width once the plot has loaded.
    /// </summary>
    private void Plot_Loaded(object sender, RoutedEventArgs e)
    {
        RefreshTicks(Control.Width);
    }

    private void Plot_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
    }

    private bool _onVlineDragged = false;
    /// <summary>
    /// A nested call made while the base handles the drag is ignored.
    /// </summary>
    protected override void VLineDragged(int key, bool isModified = true, string? vistaId = null)
    {
        if (!_onVlineDragged)
        {
            _onVlineDragged = true;
            base.VLineDragged(key, isModified, vistaId);
            _onVlineDragged = false;
        }
    }
    #endregion
}
