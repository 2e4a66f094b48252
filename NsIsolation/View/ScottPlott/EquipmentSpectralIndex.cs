/*
 * Draws an equipment-index spectrum on a ScottPlot control, relying on ScottPlotSpectralBase for
 * drawing and cursor handling. DrawSpectrals copies the bands of a single spectrum into the
 * spectral view model, draws through the base class, calls ShowHideCursor, sets the title and then
 * signals BarsDrawn. Dragging a vertical cursor maps its X position to a band through the view
 * model, sends that point to the main view model's plot commands, and shows its value.
 */
using System;
using MiriLia.Modules.Plotter;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Indexes;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;
using ScottPlot.Ticks;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsIsolation.ViewModel.EquipmentIndexes;
using ScottPlot.Plottable;

namespace MiriLia.NsModules.NsIsolation.View.ScottPlott
{
    /// <summary>
    /// Specifica per l'indice dell'apparecchiatura
    /// </summary>
    public class EquipmentSpectralIndex : ScottPlotSpectralBase, IPlotterSpectralIndex
    {
        private ScatterPlot _indexPlot;
        private ScatterPlot _referencePlot;
        private ScatterPlot _shiftedReferencePlot;
        private Crosshair _ch500;
        private NsVerticalLine _leftBand;
        private NsVerticalLine _rightBand;

        private double _tickMinY = 0;
        private double _tickMaxY = 0;
        private bool _forReport;

        /// <summary>
        /// When forReport is true, SetTtile leaves the X-axis label unset.
        /// </summary>
        public EquipmentSpectralIndex(WpfPlot control, IsolationMainVM mainVM, EquipmentIndexesSpectralVM vm, bool forReport = false) :
            base(control, mainVM)
        {
            _spectralVM = vm;
            _forReport = forReport;
        }

        public IndexEnum Index { get; set; }

        protected override string GetParametroName(int type)
        {
            // The int is cast to LevelsPlotEnum; a value with no enum name yields an empty string
            // instead of null.
            return Enum.GetName(typeof(LevelsPlotEnum), (LevelsPlotEnum)type) ?? string.Empty;
        }

        public override void DrawSpectrals(IEnumerable<SpectreValue>? values, IEnumerable<NsCursor> cursori,
            bool clear = true, bool isMedium = true)
        {
            // Bands are copied only when exactly one spectrum is passed; with none or several, the
            // view model keeps its previous bands.
            if ((values is not null && values.Count() == 1) && _spectralVM is not null)
                _spectralVM.Bands = values.First().Bands.ToList();
            // Draw the spectra
            base.DrawSpectrals(values, cursori, clear);
            // Hide the cursor
            ShowHideCursor();
            // Set titles
            SetTtile();
            // The report waits for the bars before it takes the plot's image.
            (_mainVM as IsolationMainVM)?.BarsDrawn.Set();
        }

        public void ShowReference(ReferenceViewEnum referenceView)
        {
            // Not implemented
        }

        public double GetTicksSpace(bool x = false)
        {
            var space = 1.0;
            var ticks = x ? base.PlotCtl.XAxis.GetTicks() : base.PlotCtl.YAxis.GetTicks();
            // The spacing is the gap between the first two ticks, e.g. ticks at 20 and 40 give 20;
            // with fewer than two ticks it stays 1.0.
            if (ticks is not null && ticks.Length > 1) space = ticks[1].Position - ticks[0].Position;
            return space;
        }


        public override void ViewInfo(int key, (double, double) p, bool vertical)
        {
            base.ViewInfo(key, p, vertical);
            // Rendering right after the base call makes the new info visible at once.
            Control.Render(false);
        }

        private void SetTtile()
        {
            if(_spectralVM is EquipmentIndexesSpectralVM vm)
            {
                PlotCtl.Title(vm.Analisi.HeaderSpectre);
                if(!_forReport) PlotCtl.XAxis.Label(Utility.LoadString("AxisFrequencyLabel"));
            }
        }

        protected override string GetTextTooltip((double, double) position, NsCursor cursor)
        {
            // Only the Y value is shown, with one decimal in the current culture, e.g. 42.567
            // becomes 42.6.
            return position.Item2.ToString("N1");
        }

        protected override void VLineDragged(int key, bool isModified = true, string vistaId = null)
        {
            // The flag makes a call that arrives while a drag is already being handled do nothing.
            if (!_onCursorDragged)
            {
                _onCursorDragged = true;
                try
                {
                    var p = GetPointNearestX(key, out int d);
                    // The check skips the update when GetPointNearestX returned an empty list.
                    if (p.Count > d && d >= 0)
                    {
                        _mainVM.ComandiGrafici.SetVCursorPosition(p, d, true, 0, isModified);

                        ViewInfo(key, new ValueTuple<double,double>(p[d].pointX,p[d].pointY), true);
                    }
                }
                catch (Exception ex)
                {                    
                    BaseLogged.log.Error(ex);
                }

                // The flag is reset after the catch, so a logged exception does not block later
                // drags.
                _onCursorDragged = false;
            }
        }

        protected override List<GraphicPoint> GetPointNearestX(int key, out int pointPrecisionX)
        {
            List<GraphicPoint> toRet = new List<GraphicPoint>();
            pointPrecisionX = 0;

            // Returns an empty list, with pointPrecisionX left at 0, if the cursor key is unknown,
            // the view model is not an EquipmentIndexesSpectralVM, or there is no active
            // equipment.
            if (VerticalCursors.ContainsKey(key))
            {
                if (_spectralVM is EquipmentIndexesSpectralVM spectralVM)
                {
                    if (_mainVM is IsolationMainVM mainVM && mainVM.EquipmentAttivo is not null)
                    {
                        double verticalCursorX = VerticalCursors[key].X;
                        // The cursor X is turned into a band index, and the point takes that
                        // band's Log10Bands value as X and its Spectre value as Y.
                        var idx = _spectralVM.GetBandFromPosition(verticalCursorX);
                        var detected = _spectralVM.Log10Bands[idx];

                        toRet.Add(new GraphicPoint()
                        {
                            pointX = detected,
                            pointIndex = idx,
                            pointY = spectralVM.Spectre[idx].Value,
                            param = mainVM.EquipmentAttivo.Index.Table.Spectral.SpectreLabel
                        });
                    }
                }
            }
            return toRet;
        }
    }
}
