/*
 * Draws the weighted "globali" totals beside a spectral bar chart. The spectrum flagged FullView
 * becomes a single BarPlot (_bars[0]), and every other spectrum becomes a step line over the same
 * bar slots. AddBar or AddLine stores the tick labels from _spectralVM.InitGlobali, and AddGlobali
 * uses them to place ticks. ControlRender then chooses the vertical or horizontal layout, which
 * aligns value limits with the companion spectrum plot, sizes the plot from bar count and width,
 * and writes height, width and a tick array back to _spectralVM. Cursor text and hit tests turn a
 * coordinate back into a bar label or index.
 */
using ScottPlot;
using ScottPlot.Plottable;
using ScottPlot.Renderable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ScottPlot.Control;
using System.Windows.Input;
using MiriLia.NsUtility;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using System.Drawing;
using MiriLia.NsModules.ResourceDictionaries;

namespace MiriLia.NsModules.View
{
    internal class ScottPlottHistogramGlobali: ScottPlotSpectralHistogram
    {
        string[] _globalLabels;
        double _margin = 0.0;
        /// <summary>
        /// The first bar plot, or null when _bars is null or empty; every layout and hit-test step
        /// depends on it.
        /// </summary>
        private BarPlot? _barGlobal => _bars?.Count > 0 ? _bars[0] : null;

        /// <summary>
        /// Step lines for the non-FullView spectra; cleared on each AddGlobali and read by GetMax.
        /// </summary>
        List<ScatterPlot> _scatterGlobali = new List<ScatterPlot>();

        public ScottPlottHistogramGlobali(ScottPlot.WpfPlot control, MainPlotControl window, string docId = "") : base(control, window, null, docId)
        {
        }

        public Visibility Visibility 
        { 
            get { return Control?.Visibility ?? Visibility.Collapsed; }
            set { if (Control != null) Control.Visibility = value; }
        }

        #region results methods
        public (double min, double max)? AddGlobali(UnitàDiMisura um, ScottPlot.Plot barreSpettro)
        {
            _scatterGlobali.Clear();
            (double min, double max)? min_max = null;
            try
            {
                if (_spectralVM != null)
                {
                    Control.Reset();
                    // The returned range includes the globals; it stays null when _spectralVM is
                    // null or an exception is logged.
                    min_max = _spectralVM.GetMinMaxWithGlobali();

                    var globaliFullView = _spectralVM.Globali.Keys
                        .FirstOrDefault(k => _spectralVM.Globali[k].FullView);

                    // The bar is added before the lines because AddLineGlobali takes its step
                    // edges from the bar's positions and draws nothing while no bar exists.
                    if (_spectralVM.Globali.ContainsKey(globaliFullView))
                    {
                        var globali = _spectralVM.Globali[globaliFullView];
                        AddBarGlobali(globaliFullView, globali);
                    }

                    foreach (var spettro in _spectralVM.Globali.Keys)
                    {
                        var globali = _spectralVM.Globali[spettro];
                        if (!globali.FullView)
                        {
                            AddLineGlobali(spettro, globali);
                        }
                    }

                    // The unit name labels the value axis: Y in the vertical layout, X in the
                    // horizontal one.
                    var labelAsseY = $"{um}";

                    if (_currentOrientation == ScottPlot.Orientation.Vertical)
                    {
                        PlotCtl.YLabel(labelAsseY);
                        if (_barGlobal != null)
                        {
                            if (_globalLabels?.Length > 0 && _barGlobal != null)
                                PlotCtl.XAxis.ManualTickPositions(_barGlobal?.Positions, _globalLabels);
                        }
                        PlotCtl.XAxis.TickLabelStyle(rotation: 45);
                    }
                    else
                    {
                        PlotCtl.XLabel(labelAsseY);
                        PlotCtl.YAxis.ManualTickPositions(_barGlobal?.Positions, _globalLabels);
                        PlotCtl.XAxis.TickLabelStyle(rotation: 45);
                    }
                    Control.Render(false);
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            return min_max;
        }

        public void SetPlotGlobaliVertical((double min, double max) min_max, ScottPlot.Plot barreSpettro, double barWidth)
        {
            if (barWidth > 0 && _globalLabels?.Length > 0 && _barGlobal != null && _spectralVM != null)
            {
                // The top limit is raised to the tallest bar or step value so nothing is clipped,
                // then _margin is added above it. This plot and barreSpettro get identical Y
                // limits, so their value scales line up.
                _min_max = (min_max.min, Math.Max(GetMax(), min_max.max));
                _margin = GetMargin(_min_max);
                PlotCtl.SetOuterViewLimits(PlotCtl.XAxis.Dims.Min, PlotCtl.XAxis.Dims.Max, _min_max.min, _min_max.max + _margin, 0, 0);
                barreSpettro.SetOuterViewLimits(barreSpettro.XAxis.Dims.Min, barreSpettro.XAxis.Dims.Max, _min_max.min, _min_max.max + _margin, 0, 0);
                barreSpettro.SetAxisLimitsY(_min_max.min, _min_max.max + _margin, 0);
                PlotCtl.SetAxisLimitsY(_min_max.min, _min_max.max + _margin);
                var xAxisName = ResourceDictionaries.Utility.LoadString("SpettriGlobaliLabel");
                PlotCtl.XAxis.Label(xAxisName);
                // The label font is sized from a quarter of the X axis pixel size.
                SetLabelFontSize(xAxisName, PlotCtl.XAxis.Dims.FigureSizePx * 0.25, false);
                var sizeGlobali = SetGlobaliSize(_globalLabels.Length, barWidth);
                _spectralVM.GlobaliHeight = sizeGlobali.height;
                _spectralVM.GlobaliWidth = sizeGlobali.width;
                // The X axis is shrunk to the computed width, so the globals panel takes only the
                // space its bars need.
                PlotCtl.XAxis.Dims.Resize((float)sizeGlobali.width);

                // A new zero-filled array with one slot per label, replacing any earlier one.
                _spectralVM.GlobalTickPositions = new double[_globalLabels.Length];
                // Left padding is zero so the panel sits flush against its neighbour.
                PlotCtl.ManualDataArea(new PixelPadding(0, _rightPad, _bottomPad, _topPad));
                PlotCtl.XAxis.Dims.SetPadding(0);
                SetNegative(new List<BarPlot> { _barGlobal });
                PlotCtl.Render(false);
            }
        }

        public void SetPlotGlobaliHorizontal((double min, double max) min_max, ScottPlot.Plot barreSpettro, double barWidth)
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                if (barWidth > 0)
                {
                    // The horizontal layout uses the given range as is and does not check it
                    // against GetMax.
                    _min_max = min_max;
                    _margin = GetMargin(_min_max);
                    PlotCtl.SetAxisLimitsX(_min_max.min, _min_max.max + _margin);
                    PlotCtl.SetOuterViewLimits(min_max.min, min_max.max + _margin, PlotCtl.YAxis.Dims.Min, PlotCtl.YAxis.Dims.Max, 0, 0);
                    PlotCtl.YAxis.Label(ResourceDictionaries.Utility.LoadString("SpettriGlobaliLabel"));
                    if (_globalLabels != null && _spectralVM != null)
                    {
                        var sizeGlobali = SetGlobaliSize(_globalLabels.Length, barWidth);
                        _spectralVM.GlobaliHeight = sizeGlobali.height;
                        _spectralVM.GlobaliWidth = sizeGlobali.width;
                        _spectralVM.GlobalTickPositions = new double[_globalLabels.Length];
                    }
                    PlotCtl.ManualDataArea(new PixelPadding(0, _rightPad, _bottomPad, 0));
                    PlotCtl.Render(false);
                }
            }
            catch (Exception e)
            {
                BaseLogged.log.Error(e);
            }
            BaseLogged.log.Debug("End");
        }

        public int GetGlobalFromY(double position)
        {
            var globalIndex = -1;
            if (_barGlobal != null)
            {
                // A position hits a bar when it is within half a bar width of that bar's centre.
                // With positions 0, 1, 2 and width 1, an input of 1.3 is 0.3 from 1 and gives
                // index 1, while 2.7 is outside the range and gives -1.
                var width = _barGlobal.BarWidth / 2;
                if (_barGlobal.Positions.Length > 0 && _barGlobal.Positions.Min() - width <= position
                        && position <= _barGlobal.Positions.Max() + width)
                {
                    // At an exact boundary such as 0.5, both 0 and 1 are within reach and the
                    // first match (0) wins.
                    var point = _barGlobal.Positions.FirstOrDefault(p => Math.Abs(position - p) <= width);
                    if (_barGlobal.Positions.Contains(point))
                    {
                        globalIndex = _barGlobal.Positions.ToList().IndexOf(point);
                    }
                }
            }
            return globalIndex;
        }

        public void AddBar(SpettriMediEnum spettro, UnitàDiMisura um)
        {
            // AddBar and AddLine do the same thing here: both only load the labels, which become
            // null when _spectralVM is null.
            _globalLabels = _spectralVM?.InitGlobali(um, _scalaGrafica, spettro);
        }

        public void AddLine(SpettriMediEnum spettro, UnitàDiMisura um)
        {
            _globalLabels = _spectralVM?.InitGlobali(um, _scalaGrafica, spettro);
        }
        #endregion

        #region methods

        public void Render()
        {
            Control.Render();
        }

        /// <summary>
        /// The orientation chosen earlier decides the layout; a full render follows either way.
        /// </summary>
        public void ControlRender(ScottPlot.Plot barreSpettro, double barWidth, (double min, double max) min_max)
        {
            if (_currentOrientation == ScottPlot.Orientation.Vertical)
            {
                SetPlotGlobaliVertical(min_max, barreSpettro, barWidth);
            }
            else
            {
                SetPlotGlobaliHorizontal(min_max, barreSpettro, barWidth);
            }
            Control.Render();
        }

        /// <summary>
        /// Only the dimension along the bars is set, and the other stays 0. For example, 4 bars at
        /// 30 px give 120 + 50 + 20 = 190, and limits of -0.5 to 4.5 leave half a slot at each end.
        /// A zero count or width returns (0, 0) and leaves the layout unchanged.
        /// </summary>
        public (double width, double height) SetGlobaliSize(int numBarre, double barWidth)
        {
            var globaliWidth = (float)barWidth;
            var labelWidth = 50;
            var margin = 20;
            var plotWidth = numBarre * globaliWidth;

            var size = (width: 0.0, height: 0.0);
            if (plotWidth > 0)
            {
                if (_currentOrientation == ScottPlot.Orientation.Vertical)
                {
                    PlotCtl.Layout(labelWidth, margin, padding: 0);
                    size.width = (int)(plotWidth + labelWidth + margin);
                    PlotCtl.SetAxisLimitsX(-0.5, numBarre + 0.5);
                }
                else
                {
                    PlotCtl.Layout(bottom: labelWidth, top: margin, padding: 0);
                    size.height = (int)(plotWidth + labelWidth + margin);
                    PlotCtl.SetAxisLimitsY(-0.5, numBarre + 0.5);
                }
            }
            return size;
        }

        

        /// <summary>
        /// Copies the spectrum plot's value-axis range, Y when vertical and X otherwise, so both
        /// plots share one scale.
        /// </summary>
        public void SetAxisScale(ScottPlot.Plot spettroBarre)
        {
            if (_spectralVM?.Vertical == true)
            {
                PlotCtl.SetAxisLimitsY(spettroBarre.YAxis.Dims.Min, spettroBarre.YAxis.Dims.Max);
            }
            else if (_spectralVM != null)
            {
                PlotCtl.SetAxisLimitsX(spettroBarre.XAxis.Dims.Min, spettroBarre.XAxis.Dims.Max);
            }
        }

        public override string CursorPositionFormatter(string id, bool vertical, double arg)
        {
            var position = base.CursorPositionFormatter(id, vertical, arg);
            // The argument is rounded to the nearest label index. Math.Round rounds halves to
            // even, so 1.4 and 2.5 both select index 2's neighbours as 1 and 2. Arguments outside
            // the labels keep the base text.
            if (0 <= arg && Math.Round(arg) < _globalLabels?.Length)
            {
                position = _globalLabels[(int)Math.Round(arg)];
            }
            return position;
        }
        #endregion


        #region private methods
        private void AddBarGlobali(SpettriMediEnum spettro, GlobaliPonderati globali)
        {
            // _bars is replaced by one bar holding the FullView values.
            _bars = new List<BarPlot>()
            {
                PlotCtl.AddBar(globali.ToArray(), _coloriSpettri[spettro])
            };
            if (_barGlobal != null)
            {
                _barGlobal.Orientation = _currentOrientation;
                // Negative values are filled in the same colour as positive ones.
                _barGlobal.FillColorNegative = _barGlobal.FillColor;
                _barGlobal.BarWidth = 1;
                _barGlobal.BorderColor = System.Drawing.Color.Black;
                _barGlobal.BorderLineWidth = 2;
            }
        }
        private void AddLineGlobali(SpettriMediEnum spettro, GlobaliPonderati globali)
        {

            if (_barGlobal != null)
            {
                var barWidth = _barGlobal.BarWidth;
                // Bar centres become left edges, and one right edge is appended. The last value is
                // repeated so the final step spans the last bar. For centres 0, 1, 2 at width 1,
                // the edges are -0.5, 0.5, 1.5, 2.5 and the values are a, b, c, c.
                var positions = _barGlobal.Positions.Select(p => p - barWidth / 2).ToList();
                positions.Add(positions[positions.Count - 1] + barWidth);
                var globalValues = globali.ToArray().ToList();
                globalValues.Add(globalValues[globalValues.Count - 1]);
                ScatterPlot scatterGlo;
                if (_currentOrientation == ScottPlot.Orientation.Vertical)
                {
                    scatterGlo = PlotCtl.AddScatterStep(positions.ToArray(), globalValues.ToArray(), _coloriSpettri[spettro]);
                } else
                {
                    // In the horizontal layout the axes swap: values go on X and edges on Y.
                    scatterGlo = PlotCtl.AddScatterStep(globalValues.ToArray(), positions.ToArray(), _coloriSpettri[spettro]);
                }
                _scatterGlobali.Add(scatterGlo);
                scatterGlo.LineWidth = 2;
            }
        }

        protected override void LogScaleFormat(double[] ys)
        {
            base.LogScaleFormat(ys);
            if (_barGlobal != null && _spectralVM != null)
            {
                var minMaxSpettri = _spectralVM.GetMinMax();
                // On a log scale the bars rise from the spectra's minimum rather than from zero.
                _barGlobal.ValueBase = minMaxSpettri.min;
            }
        }

        protected override string GetTextTooltip((double x, double y) position, NsCursor? a)
        {
            // The tooltip looks up the bar-axis coordinate: x when vertical, y when horizontal.
            return _spectralVM?.GetGlobalText(_currentOrientation == ScottPlot.Orientation.Vertical ? position.x : position.y, _scalaGrafica) ?? string.Empty;
        }

        protected double GetMax()
        {
            // Returns 0 when there is no bar and no step lines.
            var max = _barGlobal?.Values.Max() ?? 0;
            foreach (var lineGlobal in _scatterGlobali)
            {
                var _max = lineGlobal.Ys.Max();
                if (_max > max)
                {
                    max = _max;
                }
            }
            return max;
        }

        /// <summary>
        /// Left empty, so this plot does no size-change handling of its own.
        /// </summary>
        protected override void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        /// <summary>
        /// Left empty, so releasing the mouse does nothing on this plot.
        /// </summary>
        protected override void OmMouseUp(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion
    }
}
