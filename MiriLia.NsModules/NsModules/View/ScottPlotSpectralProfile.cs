/*
 * Draws one frequency band of a spectral time history as a single line chart and keeps it aligned
 * with a companion heat map. PlotSpectralProfile resolves the view model and extracts the selected
 * band with SetRangeValori. It then hands the result and one vertical cursor to the base
 * TimeHistory plot, and optionally switches to log scale and copies the heat map's layout. Cursor
 * drags here are forwarded to the colour map view, and CursorAlign moves this chart's cursor when
 * the other side drags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using MiriLia.Modules.Plotter;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlotControl = ScottPlot.WpfPlot;

namespace MiriLia.NsModules.View
{
    public class ScottPlotSpectralProfile : ScottPlotMap, IPlotterProfile
    {
        public delegate void EmptyDelegate();

        protected SpectralProfileVM _spectralVM2;
        /// <summary>
        /// Prefers the view model reached through the main view model and falls back to
        /// _spectralVM2 when any link in that chain is null.
        /// </summary>
        private SpectralProfileVM _spectralVM
        {
            get => _mainVM?.Plot?.SpectralProfileVM ?? _spectralVM2;
        }
        public Intervallo<double> RangeValori { get; private set; } = new Intervallo<double>();
        private ScottPlotSpectralHeatMap _detail;

        public ScottPlotSpectralProfile(ScottPlotControl control, MainPlotControl window, ScottPlotSpectralHeatMap detail,
            bool fromStatistic = false) : base(control, window)
        {
            _detail = detail;

            FromStatistic = fromStatistic;
        }

        internal void PlotSpectralProfile(TimeHistory serie, OctaveMeasureDoc omd, double frequency, bool fromStatistic = false)
        {
            // Stops when the tab is not reported active, which includes a null view model, but
            // only if a plot already exists; the null check below covers the case with no plot.
            if (_spectralVM?.IsTabAttivo(base.Id) is true == false && _plot != null)
            {
                return;
            }

            if (_spectralVM is null)
            {
                return;
            }

            _spectralVM.Bands = omd.bands;
            _spectralVM.Frequency = frequency;
            // The auxiliary weighting is copied only when the series Rank is exactly one more than
            // the band count, e.g. 31 bands and Rank 32.
            if (serie.Rank == omd.bands.Count + 1)
            {
                _spectralVM.AuxiliaryPonderation = omd.auxiliaryPond;
            }

            base.Control.Plot.Clear();

            _spectralVM.TimeHistory = new TimeHistory { Period = serie.Period, Name = _spectralVM.Label, HolesIndex = serie.HolesIndex };

            SetRangeValori(serie, _spectralVM.Band);

            var f = _spectralVM.CentralBand;
            // Without a positive frequency the view model's CentralBand is kept; otherwise
            // statistic and FFT frequencies are used as given, while other values are base-10
            // exponents, so 3 gives 1000 Hz and 2.5 rounds to 316 Hz.
            if (frequency > 0)
                f = fromStatistic || omd.IsFFT ? frequency : Math.Round(Math.Pow(10, frequency));

            var heatMapTitle = Facility.GetKilo(f.ToString(), "Hz");

            // A fresh key per call lets the log-scale step below find exactly the signal added
            // here.
            var key = Guid.NewGuid().ToString();
            base.TimeHistory(_spectralVM.TimeHistory, key, serie.Period, null, _detail,
                color: Color.Blue, cursors: new List<Cursor> { new Cursor(0, CursorType.V, _mainVM?.TabCursori.CursorV0DT, isFft: omd.IsFFT) },
                ttipLabel: heatMapTitle,
                graphHeader: fromStatistic ? string.Empty : "\n\n\n\n" + heatMapTitle,
                heatMapTitle: fromStatistic ? heatMapTitle : string.Empty);


            _spectralVM.MeasureDoc = omd;

            if (_scalaGrafica == ScalaGrafica.Logaritmica)
            {
                base.ToLogScale(base.Signals[key]);
            }

            if (!fromStatistic) MatchLayout();

            base.Control.Render(false);

            base.Control.Visibility = Visibility.Visible;
        }

        public void AxesChanged(ScottPlot.Renderable.Axis xAxis, ScottPlot.Renderable.AxisDimensions axisDim = null)
        {
            SynchMap(xAxis, base.Id);
        }

        public override void SetAxisY(Intervallo<double> amplitude)
        {
            SetAxisY(amplitude.Start, amplitude.End);
        }

        public void CursorAlign(int key, CursorType type, double newPos)
        {
            if (base.VerticalCursors.ContainsKey(key) && _mainVM.TabCursori.CursorV0DT > DateTime.MinValue)
            {
                base.VerticalCursors[key].X = newPos;
                base.Control.Render(false);
            }
        }

        public void MatchLayout()
        {
            // Layout is copied only when both controls have the same width, so the data areas of
            // profile and heat map line up.
            if (_detail?.Control?.Plot != null && _detail.Control.Width == Control.Width)
            {
                base.PlotCtl.MatchLayout(_detail.Control.Plot);
                base.Control.Render(false);
            }
        }

        internal override List<Bitmap> GetBitmap(PlotSorgentiControl sorgentiControl, bool withCursor)
        {
            return new List<Bitmap> { GetCurrentBitmap(0, 0) };
        }

        protected override void VLineDragged(int key, bool isModified = true, string vistaId = null)
        {
            _mainVM?.Plot?.SpectralColorMapVM?.ScottPlott?.CursorAlign(key, CursorType.V, VerticalCursors[key].X, isModified);
        }

        /// <summary>
        /// With data and more than one column per row, copies column band into a single-column
        /// series and records its minimum and maximum in RangeValori; otherwise the whole series is
        /// used and RangeValori keeps its previous values.
        /// </summary>
        private void SetRangeValori(TimeHistory serie, int band)
        {
            if (serie.Count > 0 && serie.Values[0].Length > 1)
            {
                RangeValori.Start = double.MaxValue;
                RangeValori.End = double.MinValue;
                _spectralVM.TimeHistory.Timestamps = new DateTime[serie.Timestamps.Length - serie.EndOffset];
                _spectralVM.TimeHistory.Values = new double[serie.Timestamps.Length - serie.EndOffset][];
                // The last EndOffset samples are skipped, so 10 timestamps with EndOffset 2 give 8
                // points, each shifted forward by Period milliseconds.
                for (var k = 0; k < serie.Timestamps.Length - serie.EndOffset; k++)
                {
                    var ts = serie.Timestamps[k].AddMilliseconds(serie.Period);

                    var v = serie.Values[k][band];
                    _spectralVM.TimeHistory.Timestamps[k] = ts;
                    _spectralVM.TimeHistory.Values[k] = new[] { v };
                    if (v < RangeValori.Start)
                    {
                        RangeValori.Start = v;
                    }

                    if (v > RangeValori.End)
                    {
                        RangeValori.End = v;
                    }
                }
                _spectralVM.SetVisteCompatibili();
            }
            else
            {
                _spectralVM.TimeHistory = serie;
            }
        }
    }
}
