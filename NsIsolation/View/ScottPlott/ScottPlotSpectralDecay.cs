/*
 * Draws reverberation-decay spectra on a ScottPlot control. The X axis holds the log10 of each
 * band frequency, and Y values are stored multiplied by 1000. DrawSingoloSpettro caches each drawn
 * series in _ys2 under a key built from its dynamic. GetPointNearestX reads that cache whenever a
 * vertical cursor moves, and the resulting points go to ComandiGrafici and to the info box. Cursor
 * movement runs both ways: SelectBand moves cursor 0 to a band index, while VLineDragged writes
 * the dragged band back to the table's BandSelected. _onCursorDragged blocks SelectBand while that
 * write-back runs.
 */
using MiriLia.Modules.Plotter;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Licenze;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;
using ScottPlot.Ticks;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MiriLia.NsModules.NsIsolation.View.ScottPlott
{
    /// <summary>
    /// Plot per il decadimento spettrale
    /// </summary>
    public class ScottPlotSpectralDecay : ScottPlotSpectralBase, IPlotterSpectralDecay
    {
        /// <summary>
        /// Set only when the main view model passed to the constructor is an IsolationMainVM;
        /// otherwise null, so cursor registration in AddVerticalCursor is skipped.
        /// </summary>
        private IsolationMainVM _isolationMainVM;
        /// <summary>
        /// Added to the dynamic value to key average series in _ys2 apart from detail series of the
        /// same dynamic. For example, dynamic 2 gives detail key 2 and average key 102.
        /// </summary>
        private const int OFFSET_DINAMICA_AVERAGE = 100;

        public ScottPlotSpectralDecay(WpfPlot control,
                                      MainWindowViewModel mainVM,
                                      ReverbDecayPlotVM vm)
            : base(control, mainVM)
        {
            _spectralVM = vm;
            if (mainVM is IsolationMainVM)
            {
                _isolationMainVM = mainVM as IsolationMainVM;
            }
        }

        /// <summary>
        /// Moves cursor 0 to the given band's log10 position and publishes the nearest points. It
        /// does nothing during a drag, when the band is out of range, when _spectralVM is null (the
        /// lifted comparison is false), when cursor 0 does not exist, or when the cursor is already
        /// there.
        /// </summary>
        public void SelectBand(int band)
        {
            if (!_onCursorDragged)
                if (0 <= band && band < _spectralVM?.Log10Bands.Length)
                    if (VerticalCursors.ContainsKey(0))
                    {
                        double t = _spectralVM.Log10Bands[band];
                        if (VerticalCursors[0].X != t)
                        {
                            PosizionaCursoreVerticale(0, t);
                            var pts = GetPointNearestX(0, out int nearestIndex);
                            _mainVM.ComandiGrafici.SetVCursorPosition(pts, nearestIndex, true, GetTypeId(0));
                        }
                    }
        }
        /// <summary>
        /// Converts the frequency interval to log10 because the X axis is plotted in log10 units.
        /// For example, 100 to 5000 becomes 2 to about 3.70. The limits are unlocked, set, then
        /// locked again so panning or zooming cannot move them.
        /// </summary>
        public override void SetAxisX(Intervallo<double> intervallo)
        {
            var minx = Math.Log10(intervallo.Start);
            var maxx = Math.Log10(intervallo.End);

            PlotCtl.XAxis.LockLimits(false);
            PlotCtl.XAxis.Dims.SetAxis((float)minx, (float)maxx);
            PlotCtl.XAxis.LockLimits(true);

            Control.Render(false);
        }

        /// <summary>
        /// Scales the interval by 1000 to match stored Y values, so 0 to 2 becomes 0 to 2000.
        /// </summary>
        public override void SetAxisY(Intervallo<double> intervallo)
        {
            PlotCtl.YAxis.LockLimits(false);
            PlotCtl.YAxis.Dims.SetAxis((float)intervallo.Start * 1000, (float)intervallo.End * 1000);
            PlotCtl.YAxis.LockLimits(true);

            Control.Render(false);
        }

        public override void PosizonaCursore(int key, double x, bool vertical, string plotIndex = "", bool drag = false, bool isModified = true, string? vistaId = null)
        {
            base.PosizonaCursore(key, x, vertical, plotIndex, drag, isModified, vistaId);
        }

        /// <summary>
        /// After the base adds the cursor, a valid key whose position maps to a band also registers
        /// a frequency cursor in the isolation cursor tab. It carries that band's frequency, the
        /// active partition and the active source position.
        /// </summary>
        protected override (int, string) AddVerticalCursor(IsolationMainVM vm, double x)
        {
            var (key, label) = base.AddVerticalCursor(vm, x);
            if (key != -1 && _spectralVM != null)
            {
                int band = _spectralVM.GetBandFromPosition(x);
                int typeId = GetTypeId(key);
                if (band >= 0)
                    _isolationMainVM?.IsolationCursoriTab?.AddCursor(new CursorFrequency(typeId, CursorType.XFrequency, _spectralVM.Bands[band], -1, label),
                                                                 LevelsPlotEnum.ReverberationGlobals,
                                                                 _spectralVM.Bands,
                                                                 vm.PartitionAttiva?.Partition.Id,
                                                                 vm?.PartitionAttiva?.PosizioneSorgente?.Id);
            }
            return (key, label);
        }

        /// <summary>
        /// Casts the integer to LevelsPlotEnum and looks up the label in _spettri. Globals use the
        /// Id of the last value of that type, average uses the selected detail's dynamic as key,
        /// and detail uses the id built from dynamic and measure name. A missing entry gives an
        /// empty string.
        /// </summary>
        protected override string GetParametroName(int typeInt)
        {
            LevelsPlotEnum type = (LevelsPlotEnum)typeInt;
            string label = string.Empty;
            var dinamica = (_mainVM as IsolationMainVM)?.PartitionAttiva?.Reverberation?.TableActive?.DetailSelected?.Dinamica.ToString();
            switch (type)
            {
                case LevelsPlotEnum.ReverberationGlobals:
                    if (_spectreValues.LastOrDefault(v => v.Type == type)?.Id is string globalsId && _spettri.ContainsKey(globalsId))
                        label = _spettri[globalsId].Label;
                    break;
                case LevelsPlotEnum.ReverberationAverage:
                    if (dinamica != null && _spettri.ContainsKey(dinamica))
                        label = _spettri[dinamica.ToString()].Label;
                    break;
                case LevelsPlotEnum.ReverberationDetail:
                    var d = (_mainVM as IsolationMainVM)?.PartitionAttiva?.Reverberation.TableActive?.DetailSelected?.MisuraName;
                    var detailid = SpectreValue.GetDetailId(dinamica, d);
                    if (_spettri.ContainsKey(detailid))
                        label = _spettri[detailid].Label;
                    break;
            }
            return label;
        }

        /// <summary>
        /// Empty spectra are ignored. Bands are rebuilt from the spectrum's keys before drawing,
        /// and the base is always called with isMedium true, whatever the caller passed.
        /// </summary>
        protected override void DrawSingoloSpettro(SpectreValue val, LineStyle lineStyle = LineStyle.Solid, bool isMedium = true)
        {
            if (_spectralVM != null && val.Values.Count > 0)
            {
                _spectralVM.Bands = [.. val.Values.Keys];
                base.DrawSingoloSpettro(val, lineStyle, true);
                PlotCtl.Legend(true, Alignment.UpperCenter);
                // Only the first series stored for a key is kept. A later spectrum with the same
                // dynamic and kind does not replace it.
                int key = val.Type == LevelsPlotEnum.ReverberationAverage ? (int)val.Dinamica + OFFSET_DINAMICA_AVERAGE : (int)val.Dinamica;
                if (!_ys2.ContainsKey(key) && _ys != null)
                {
                    _ys2.Add(key, [_ys]);
                }
                PlotCtl.XAxis.Label(Utility.LoadString("ColHeaderBanda"));
                PlotCtl.YAxis.Label(Utility.LoadString("AsseSecondiLabel"));
            }
        }

        protected override Color GetColor(LevelsPlotEnum type, bool medium)
        {
            var res = base.GetColor(type, medium);
            return res;
        }

        /// <summary>
        /// Builds one point per visible series at the cursor's band, in the order average, detail,
        /// globals, with series indices 0, 1 and 2. pointPrecisionX is always 0. The list stays
        /// empty if the cursor is missing, the position maps to no band, or _ys2 has no entry for
        /// the table's current dynamic.
        /// </summary>
        protected override List<GraphicPoint> GetPointNearestX(int key, out int pointPrecisionX)
        {
            List<GraphicPoint> pts = [];
            pointPrecisionX = 0;
            if (VerticalCursors.ContainsKey(key) && _spectralVM != null)
            {
                double x = VerticalCursors[key].X;
                int band = _spectralVM.GetBandFromPosition(x);
                double p = _spectralVM.GetBandFromY(x);
                int searchKey;
                double y = 0;
                if (band >= 0)
                {
                    if (_spectralVM is ReverbDecayPlotVM vm && _ys2.GetValueOrNull((int)vm.Table.Dinamica) != null)
                    {
                        searchKey = (int)vm.Table.Dinamica;
                        if (vm.ShowRTAverage)
                        {
                            y = Convert.ToDouble(_ys2.GetValueOrNull(searchKey + OFFSET_DINAMICA_AVERAGE)?.FirstOrDefault()?.GetValue(band));
                            string label1 = GetParametroName(5);
                            pts.Add(new GraphicPoint(p, y, 0, label1, 0));
                        }
                        if (vm.ShowRTDetail)
                        {
                            y = Convert.ToDouble(_ys2.GetValueOrNull(searchKey)?.FirstOrDefault()?.GetValue(band));
                            string label1 = GetParametroName(6);
                            pts.Add(new GraphicPoint(p, y, 0, label1, 1));
                        }
                        if (vm.ShowRTGlobals)
                        {
                            // Globals are always read from key 0, whatever dynamic is active.
                            y = Convert.ToDouble(_ys2.GetValueOrNull(0)?.FirstOrDefault()?.GetValue(band));
                            string label1 = GetParametroName(4);
                            pts.Add(new GraphicPoint(p, y, 0, label1, 2));
                        }
                    }
                }
            }
            return pts;
        }

        /// <summary>
        /// The flag is set before BandSelected is changed, so any SelectBand call made meanwhile
        /// returns early. Exceptions, including indexing an empty point list, are logged. The flag
        /// is reset after the try so it never stays set.
        /// </summary>
        protected override void VLineDragged(int key, bool isModified = true, string? vistaId = null)
        {
            try
            {
                var pts = GetPointNearestX(key, out int nearestIndex);
                _mainVM.ComandiGrafici.SetVCursorPosition(pts, nearestIndex, true, GetTypeId(key), isModified);

                _onCursorDragged = true;
                if (_spectralVM is ReverbDecayPlotVM vm)
                {
                    vm.Table.BandSelected = _spectralVM.GetBandFromPosition(VerticalCursors[key].X);
                }
                ViewInfo(key, (pts[nearestIndex].pointX, pts[nearestIndex].pointY), true);
            }
            catch (Exception e)
            {
                BaseLogged.log.Error(e);
            }
            _onCursorDragged = false;
        }

        /// <summary>
        /// Ignores the given point and anchors the info box at the right edge of the X axis and at
        /// 70 percent of the Y maximum. For example, a Y max of 3000 gives 2100.
        /// </summary>
        public override void ViewInfo(int key, (double, double) p, bool vertical)
        {
            p.Item1 = PlotCtl.XAxis.Dims.Max;
            p.Item2 = PlotCtl.YAxis.Dims.Max * .7;
            base.ViewInfo(key, p, vertical);
            Control.Render(false);
        }

        /// <summary>
        /// Divides each value by 1000 back to the interval's units and puts one label per line.
        /// </summary>
        protected override string GetTextTooltip((double, double) position, NsCursor cursor)
        {
            var pyv = cursor.PositionsY.ToList().Select(y =>
            {
                return new CursorPosition(y.ParameterName, y.ParameterValue / 1000);
            });
            return string.Join(Environment.NewLine, pyv.Select(b => b.Label));
        }

        protected override void Clear()
        {
            base.Clear();
            // Spectrum labels are cleared as well, so GetParametroName returns empty until spectra
            // are drawn again.
            _spettri.Clear();
        }

        protected override void RefreshTicks(double size = -1)
        {
            base.RefreshTicks(size);
            PlotCtl.YAxis.GetTicks(double.NegativeInfinity, double.PositiveInfinity)
                .Where(t => t.IsMajor)
                .ToArray();
            // Tick count is ceil(max/1000), clamped to 10..20. A max of 3500 gives 4, so 10 ticks.
            // A max of 15000 gives 15, and 25000 gives 20. Ticks start at 0 and step evenly, and
            // labels show the position divided by 1000 with two decimals. A step of 500, for
            // example, gives 0.00, 0.50 and so on.
            var range = PlotCtl.YAxis.Dims.Max;
            var size1 = (int)Math.Ceiling(range / 1000);
            var tickCount = size1 < 20 ? size1 < 10 ? 10 : size1 : 20;
            var turnTicks = new double[tickCount];
            var turnNames = new string[tickCount];
            var step = FunzioniMatematiche.RoundToNearestDivisor(range / tickCount);
            for (int i = 0; i < tickCount; i++)
            {
                var position = i * step;
                turnTicks[i] = position;
                turnNames[i] = (position / 1000).ToString("F2");
            }
            PlotCtl.YAxis.ManualTickPositions(turnTicks, turnNames);
        }
    }
}
