using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot.Plottable;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Spectral histogram of a measurement: the levels of its bands as bars, at one time or
    /// averaged over an interval, with the measurement's lowest and highest spectrum on request,
    /// cursors on the bars and a vertical or horizontal layout. The bands run along X (vertical
    /// bars) or Y (horizontal bars) at positions 0, 1, 2…
    /// </summary>
    public class ScottPlotSpectralHistogram : ScottPlott
    {
        protected SpectralHistogramVM _spectralVM2;
        protected List<BarPlot> _bars = new List<BarPlot>();
        protected Dictionary<SpettriMediEnum, Color> _coloriSpettri = new Dictionary<SpettriMediEnum, Color> { { SpettriMediEnum.SpettroMinimoPerFrequenza, Color.Green }, { SpettriMediEnum.SpettroMassimoPerFrequenza, Color.Red }, { SpettriMediEnum.SpettroMedioLogaritmico, Color.Blue }, { SpettriMediEnum.SpettroMedioAritmetico, Color.Orange } };
        /// <summary>Lowest and highest level shown.</summary>
        protected (double min, double max) _min_max;
        protected float _rightPad = 10, _bottomPad = 50, _topPad = 10;
        protected ScottPlot.Orientation _currentOrientation = ScottPlot.Orientation.Vertical;
        /// <summary>The plot of the overall levels beside the bars.</summary>
        protected ScottPlot.WpfPlot _globals;
        private readonly Dictionary<SpettriMediEnum, ScatterPlot> _spettriMedi = new Dictionary<SpettriMediEnum, ScatterPlot>();
        private TimeHistory _serie;
        private readonly ScottPlottHistogramGlobali _histogramGlobali;
        private UnitàDiMisura _um;

        public ScottPlotSpectralHistogram(ScottPlot.WpfPlot control, MainPlotControl window, ScottPlot.WpfPlot globals, string docId = "") : base(control, window, docId)
        {
            _globals = globals;
            if (globals != null)
                _histogramGlobali = new ScottPlottHistogramGlobali(globals, window, docId);
        }

        /// <summary>The view model of the histogram open in the main plot, else the one set on this plot.</summary>
        protected SpectralHistogramVM _spectralVM => _mainVM?.Plot?.SpectralHistogramVM ?? _spectralVM2;

        /// <summary>The spectrum of serie at timeStamp (the sample nearest to it).</summary>
        public void PlotSpectralHistogram(TimeHistory serie, DateTime timeStamp, OctaveMeasureDoc omc, UnitàDiMisura um, NsVistaBase vista = null)
        {
            if (serie == null || serie.Count == 0 || omc == null)
                return;
            var index = Enumerable.Range(0, serie.Count).MinBy(i => Math.Abs((serie.Timestamps[i] - timeStamp).Ticks));
            DrawBars(serie, serie.Values[index].Take(omc.bands.Count).ToArray(), omc, um);
        }

        /// <summary>
        /// The spectrum of serie over intervallo (the samples stamped in Start &lt; t &lt;= End): per band
        /// the energy mean (10 log10 of the mean of 10^(L/10)) of levels in dB, the plain mean of other units.
        /// </summary>
        public void PlotSpectralHistogram(TimeHistory serie, IntervalloDateTime intervallo, OctaveMeasureDoc omc, UnitàDiMisura um, NsVistaBase vista = null)
        {
            if (serie == null || omc == null)
                return;
            var righe = Enumerable.Range(0, serie.Count).Where(i => intervallo.PointIn(serie.Timestamps[i])).ToList();
            if (righe.Count == 0)
                return;
            var valori = Enumerable.Range(0, omc.bands.Count).Select(b => um == UnitàDiMisura.dB
                ? 10 * Math.Log10(righe.Average(i => Math.Pow(10, serie.Values[i][b] / 10)))
                : righe.Average(i => serie.Values[i][b])).ToArray();
            DrawBars(serie, valori, omc, um);
        }

        private void DrawBars(TimeHistory serie, double[] valori, OctaveMeasureDoc omc, UnitàDiMisura um)
        {
            _serie = serie;
            _um = um;
            if (_spectralVM != null)
            {
                _spectralVM.Bands = omc.bands.ToList();
                _spectralVM.MeasureDoc = omc;
                _spectralVM.BarValues = valori.ToList();
                _spectralVM.SpettriMedi.Clear();
                _spectralVM.Globali.Clear();
                _spectralVM.RefreshAction = () => { ColoraBarre(); Disponi(); };
                _spectralVM.HilightBarAction = index => AddRemoveCursor(index, true, false);
            }
            PlotCtl.Clear();
            _bars.Clear();
            _spettriMedi.Clear();
            VerticalCursors.Clear();
            HorizontalCursors.Clear();
            _xs = Enumerable.Range(0, valori.Length).Select(i => (double)i).ToArray();
            _ys = valori;
            var finiti = valori.Where(double.IsFinite).ToList();
            _min_max = finiti.Count > 0 ? (finiti.Min(), finiti.Max()) : (0, 0);
            ColoraBarre();
            Disponi();
        }

        /// <summary>
        /// Draws the bars: in one colour, or with the view model's SpettroPieno each in the colour of
        /// the colour map's class that holds its level (the colours under and over the classes outside them).
        /// </summary>
        private void ColoraBarre()
        {
            foreach (var vecchia in _bars)
                PlotCtl.Remove(vecchia);
            _bars.Clear();
            var settings = _spectralVM?.SpettroPieno == true ? _spectralVM.Settings : null;
            if (settings == null || settings.Intensities.Count == 0)
                _bars.Add(PlotCtl.AddBar(_ys, Color.SteelBlue));
            else
            {
                for (var i = 0; i < _ys.Length; i++)
                {
                    var classe = settings.Intensities.FirstOrDefault(c => _ys[i] >= c.Range.Start && _ys[i] < c.Range.End);
                    var colore = classe?.Color ?? (_ys[i] < settings.Intensities.Min(c => c.Range.Start) ? settings.ColorUnderIntensity : settings.ColorOverIntensity);
                    var barra = PlotCtl.AddBar(new[] { _ys[i] }, colore);
                    barra.Positions = new[] { _xs[i] };
                    _bars.Add(barra);
                }
            }
            foreach (var bar in _bars)
            {
                bar.Orientation = _currentOrientation;
                bar.BorderColor = Color.Black;
            }
            SetNegative(_bars);
        }

        /// <summary>Puts the band labels and the level range on the axes of the current layout.</summary>
        private void Disponi()
        {
            if (_bars.Count == 0)
                return;
            var labels = SpectralVMBase.GetLabelView((_spectralVM?.Bands ?? new List<double>()).Select(b => b.ToString()).ToArray(), _xs.Length < 32).ToArray();
            var (bandAxis, levelAxis) = _currentOrientation == ScottPlot.Orientation.Vertical ? (PlotCtl.XAxis, PlotCtl.YAxis) : (PlotCtl.YAxis, PlotCtl.XAxis);
            if (labels.Length == _xs.Length)
                bandAxis.ManualTickPositions(_xs, labels);
            bandAxis.Label("Hz");
            levelAxis.AutomaticTickPositions();
            levelAxis.Label(_um.ToString());
            var margin = GetMargin(_min_max);
            bandAxis.Dims.SetAxis(-0.5, _xs.Length - 0.5);
            levelAxis.Dims.SetAxis(Math.Min(_min_max.min, _bars[0].ValueBase), _min_max.max + margin);
            Control.Render(false);
        }

        /// <summary>A tenth of the level range (1 when the levels are all equal), left free above the bars.</summary>
        protected double GetMargin((double min, double max) minMax)
        {
            var span = minMax.max - minMax.min;
            return span > 0 ? span / 10 : 1;
        }

        /// <summary>Bars start from 0, or from the lowest level when levels are below 0 (negative bars take the same fill).</summary>
        protected void SetNegative(List<BarPlot> bars)
        {
            foreach (var bar in bars)
            {
                bar.ValueBase = Math.Min(0, Math.Floor(_min_max.min));
                bar.FillColorNegative = bar.FillColor;
            }
        }

        /// <summary>Turns the bars from vertical to horizontal and back.</summary>
        public void Ruota()
        {
            _currentOrientation = _currentOrientation == ScottPlot.Orientation.Vertical ? ScottPlot.Orientation.Horizontal : ScottPlot.Orientation.Vertical;
            if (_spectralVM != null)
                _spectralVM.Vertical = _currentOrientation == ScottPlot.Orientation.Vertical;
            foreach (var bar in _bars)
                bar.Orientation = _currentOrientation;
            foreach (var (spettro, linea) in _spettriMedi.ToList())
            {
                (linea.Xs, linea.Ys) = (linea.Ys, linea.Xs);
            }
            Disponi();
        }

        /// <summary>
        /// Shows (show) or takes away the lowest, mean or highest level of each band over the
        /// measurement, as a step line over the bars.
        /// </summary>
        public void ShowSpettroMedio(SpettriMediEnum spettro, bool show)
        {
            if (_spettriMedi.Remove(spettro, out var old))
                PlotCtl.Remove(old);
            _spectralVM?.SpettriMedi.Remove(spettro);
            var bands = _spectralVM?.Bands;
            if (show && _serie?.Count > 0 && bands?.Count > 0)
            {
                var livelli = SpettriMedi.GetSpettri(bands, _serie.Timestamps, _serie.Values, _um, new List<IntervalloDateTime>())[spettro].Select(s => s.Value).ToList();
                var posizioni = _xs.Select(x => x - 0.5).Append(_xs[^1] + 0.5).ToArray();
                livelli.Add(livelli[^1]);
                var linea = _currentOrientation == ScottPlot.Orientation.Vertical
                    ? PlotCtl.AddScatterStep(posizioni, livelli.ToArray(), _coloriSpettri[spettro], 2)
                    : PlotCtl.AddScatterStep(livelli.ToArray(), posizioni, _coloriSpettri[spettro], 2);
                _spettriMedi[spettro] = linea;
                _spectralVM.SpettriMedi[spettro] = livelli.Take(bands.Count).ToList();
            }
            Control.Render(false);
            RefreshGlobali();
        }

        /// <summary>Draws beside the bars the A, C and Z global levels of the spectra shown over them.</summary>
        private void RefreshGlobali()
        {
            if (_histogramGlobali == null || _spectralVM == null)
                return;
            _histogramGlobali._spectralVM2 = _spectralVM;
            _histogramGlobali._mainVMBase = _mainVMBase;
            _spectralVM.Globali.Clear();
            foreach (var spettro in _spectralVM.SpettriMedi.Keys)
                _histogramGlobali.AddBar(spettro, _um);
            var minMax = _histogramGlobali.AddGlobali(_um, PlotCtl);
            var bandAxis = _currentOrientation == ScottPlot.Orientation.Vertical ? PlotCtl.XAxis : PlotCtl.YAxis;
            if (minMax != null && _xs.Length > 0)
                _histogramGlobali.ControlRender(PlotCtl, bandAxis.Dims.DataSizePx / _xs.Length, minMax.Value);
        }

        /// <summary>Text of the tooltip at position: the band of the bar there and its level.</summary>
        protected new virtual string GetTextTooltip((double x, double y) position, NsCursor cursor)
        {
            var index = (int)Math.Round(_currentOrientation == ScottPlot.Orientation.Vertical ? position.x : position.y);
            var bands = _spectralVM?.Bands;
            return bands != null && index >= 0 && index < bands.Count && index < _ys.Length
                ? $"{bands[index].ToString().GetKilo("Hz")}: {_ys[index]:N1} {_um}"
                : string.Empty;
        }

        /// <summary>Index of the bar under the mouse, or -1.</summary>
        public int GetBarActive()
        {
            var (x, y) = Control.GetMouseCoordinates();
            var position = (int)Math.Round(_currentOrientation == ScottPlot.Orientation.Vertical ? x : y);
            return position >= 0 && position < _xs.Length ? position : -1;
        }

        /// <summary>Puts (add) a cursor on bar index, or takes it away.</summary>
        public void AddRemoveCursor(int index, bool add, bool isModified)
        {
            ViewVerticalCursor(add, index, (double)index);
            if (add)
                VLineDragged(index, isModified);
        }

        /// <summary>
        /// Wires the histogram's toolbar in control: rotate, lowest, mean and highest spectrum, add to the
        /// project's measurements, confirm the tonal component shown.
        /// </summary>
        public void SetBindings(FrameworkElement control)
        {
            if (control.FindName("ButtonRuota") is ButtonBase ruota)
                ruota.Click += (s, e) => Ruota();
            if (control.FindName("ButtonSpettroMinimo") is ToggleButton minimo)
                minimo.Click += (s, e) => ShowSpettroMedio(SpettriMediEnum.SpettroMinimoPerFrequenza, minimo.IsChecked == true);
            if (control.FindName("ButtonSpettroMassimo") is ToggleButton massimo)
                massimo.Click += (s, e) => ShowSpettroMedio(SpettriMediEnum.SpettroMassimoPerFrequenza, massimo.IsChecked == true);
            if (control.FindName("ButtonSpettroMedioLog") is ToggleButton medioLog)
                medioLog.Click += (s, e) => ShowSpettroMedio(SpettriMediEnum.SpettroMedioLogaritmico, medioLog.IsChecked == true);
            if (control.FindName("ButtonSpettroMedioAri") is ToggleButton medioAri)
                medioAri.Click += (s, e) => ShowSpettroMedio(SpettriMediEnum.SpettroMedioAritmetico, medioAri.IsChecked == true);
            if (control.FindName("AddToProjectMeasurements") is ButtonBase aggiungi)
                aggiungi.Click += (s, e) => _spectralVM?.AddToProjectMeasurementsAction?.Invoke(_mainVM, _spectralVM);
            if (control.FindName("ButtonConfermaTonale") is ButtonBase conferma)
                conferma.Click += (s, e) => _spectralVM?.ConfermaTonale();
        }
    }
}
