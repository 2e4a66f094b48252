/*
 * Draws a spectral statistic as a heat map where each row is a frequency band and each column one
 * time period, coloured by the selected per-period percentile. Statistica loads the matrix through
 * LoadIntensities and rounds its range to multiples of Ampiezza. It then builds a stepped colour
 * map with a colorbar and places the map so column i spans _minX + i·_stepX to the next step and
 * band i spans Y from i to i+1. Vertical cursors snap to a column and feed the single-detail view;
 * horizontal cursors snap to a band and feed the double-detail view. Band i is always read from
 * matrix row (rows − 1) − i.
 */
using MiriLia.Modules.Plotter;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MiriLia.NsModules.View
{
    public class ScottPlotStatisticHeatMapSpectral : ScottPlotStatisticHeatMap
    {
        TimeHistory _spectral;
        AnalisiStatisticaResult _asr;
        ScottPlotSpectralHeatMap _spectralHeatmap;
        string[] _labels;
        SpectralColorMapVM _spectralVM { get => _mainVM.Plot?.SpectralColorMapVM; }

        ScottPlot.Drawing.Colormap _colorMapDef = ScottPlot.Drawing.Colormap.Viridis;
        List<Heatmap> _heatMap = new List<Heatmap>();
        public Intervallo<double> RangeValori { get; private set; } = new Intervallo<double>();
        public double Ampiezza { get; set; } = 10;

        public ScottPlotStatisticHeatMapSpectral(ScottPlot.WpfPlot control,
                                                 MainPlotControl window,
                                                 List<AnalisiStatisticaResult> analisi,
                                                 string docId = "" )
                                      : base( control, window, analisi, docId )
        {
            _spectralHeatmap = new ScottPlotSpectralHeatMap(control, window, docId);
            if (analisi?.Count == 1)
            {
                _asr = analisi[0];
            }          

            VLINE_DRAGGED_DELAY = 100;
        }

      

        public override void Statistica( AnalisiStatisticaResult stat, MainWindowViewModel mainVM )
        {
            BaseLogged.log.Debug( "Begin" );
            try
            {
                _statistica = stat;
                _cursori = stat.Cursors.Select(c => (CursorBase)c).ToList();                

                LoadIntensities( stat );
               
                // The period in milliseconds becomes a width in OLE Automation days by adding it
                // to day zero and converting back; a 60000 ms period gives 1/1440 ≈ 0.000694.
                _stepX = (DateTime.FromOADate(0) + TimeSpan.FromMilliseconds(_spectral.Period)).ToOADate();

                // The colour scale starts at the truncated minimum lowered to a multiple of
                // Ampiezza: with Ampiezza 10, a minimum of 43.7 gives 43 and then 40.
                double minIntensity = Math.Truncate(_intensità.Cast<double>().Min());
                minIntensity = minIntensity - minIntensity % Ampiezza;
                // The maximum is truncated, raised by one, then lifted to the next multiple of
                // Ampiezza unless already on one: 78.2 gives 79 and then 80, while 79.5 gives 80
                // and stays there.
                double maxIntensity = Math.Truncate(_intensità.Cast<double>().Max()) + 1;
                maxIntensity = maxIntensity % Ampiezza == 0 ? maxIntensity : maxIntensity + ( Ampiezza - maxIntensity % Ampiezza );

                // GetColorMap also adds the colorbar to the plot, so it runs once per draw and
                // relies on Refresh clearing the plot first.
                ScottPlot.Drawing.Colormap colorMap = GetColorMap(minIntensity, maxIntensity);

                var heatmap = PlotCtl.AddHeatmap(_intensità, colorMap);

                // Passing the rounded bounds fixes the colour scale to the same range the colorbar
                // shows, not to the raw data extremes.
                heatmap.Update( _intensità, null, minIntensity, maxIntensity );


                heatmap.OffsetX = _minX;
                heatmap.CellWidth = _stepX;

                // Each band occupies one unit of height, so the Y range is 0 to the band count,
                // and both the view and the outer limits are held to the data extent.
                PlotCtl.SetAxisLimits( _minX, _maxX, 0, stat.Bande.Count );

                PlotCtl.SetOuterViewLimits( _minX, _maxX, 0, stat.Bande.Count );
                PlotCtl.XAxis.DateTimeFormat( true );

                _labels = SpectralVMBase.GetLabelView( stat.Bande.Select(b => b.ToString()).ToArray(), true ).ToArray();

                // Tick positions i + 0.5 put each band label at the centre of its row.
                var bandeYs = stat.Bande.Select((b,i)=> i + 0.5).ToArray();
                PlotCtl.YTicks( bandeYs, _labels );

                ViewCursors( _minX, _minY, _stepX );

                Control.Render( false );

            }
            catch( Exception ex )
            {
                BaseLogged.log.Error( ex );
            }
            BaseLogged.log.Debug( "End" );
        }

        public override string CursorPositionFormatter( string id, bool vertical, double arg )
        {
            string pointX = string.Empty;
            // A vertical cursor sits at a column centre, so removing half a step gives the period
            // start; the end adds TimeRange, or nothing when TimeRange is unset.
            if( vertical )
            {
                var delay = _statistica.Parameters.TimeRange.HasValue ? _statistica.Parameters.TimeRange.Value : TimeSpan.Zero;
                var dateStart = DateTime.FromOADate( arg - _stepX / 2 );
                var startTime = dateStart.RoundToSecond().TimeOfDay;
                var endTime = startTime + delay;
                pointX = startTime.ToString( "hh\\:mm\\:ss" ) + " - " + endTime.ToString( "hh\\:mm\\:ss" );
            }
            else
            {
                // The truncated Y is the band index, so a cursor at 3.5 shows the fourth label.
                pointX = _labels[Convert.ToInt32(Math.Truncate( arg ))] + " Hz";
            }
            return "S" + id + ": " + pointX;
        }

        /// <summary>
        /// Clears the plot and both cursor dictionaries before redrawing, because Statistica adds a
        /// new heat map, colorbar and cursors each time it runs.
        /// </summary>
        public override void Refresh()
        {
            PlotCtl.Clear();
            VerticalCursors.Clear();
            HorizontalCursors.Clear();            

            Statistica( _statistica, _mainVM );
        }

        /// <summary>
        /// Moves the base default position back half a step, from a column's right edge to its
        /// centre.
        /// </summary>
        protected override double GetVCursorDefPositionX( object objInitialPosition ) => base.GetVCursorDefPositionX( objInitialPosition ) - _stepX / 2;

        protected override double GetHCursorDefPositionY( double? initialPosition )
        {
            // The default horizontal cursor goes to the centre of the middle band: 31 bands give
            // 15.5, truncated to 15, then 15.5; 30 bands also end at 15.5.
            return Math.Truncate(_statistica.Bande.Count / 2.0)+ 0.5;
        }

        /// <summary>
        /// Loads data only when per-period analyses exist, a percentile is selected, and its
        /// position in the active view's list indexes an existing analysis; otherwise _intensità
        /// and the X and Y bounds keep their previous values.
        /// </summary>
        protected override void LoadIntensities( AnalisiStatisticaResult stat )
        {
            if (stat.SpectralAnalysisPerPeriod?.Count > 0)
            {
                if (_mainVM.ComandiGrafici.PercentilePerPeriodoSelected.HasValue)
                {
                    int percentileIndex = (_mainVM.VistaStatAttiva?.PercentiliPerPeriodo.IndexOf(_mainVM.ComandiGrafici.PercentilePerPeriodoSelected.Value) ?? -1);

                    if (0 <= percentileIndex && percentileIndex < stat.SpectralAnalysisPerPeriod.Count)
                    {
                        _spectral = stat.SpectralAnalysisPerPeriod[percentileIndex].TimeHistoryConnected(false);
                        // X bounds come from the first and last timestamps, Y bounds from the
                        // first and last band values.
                        _minX = _spectral.Timestamps[0].ToOADate();
                        _maxX = _spectral.Timestamps[_spectral.Count - 1].ToOADate();
                        _minY = stat.Bande[0];
                        _maxY = stat.Bande[stat.Bande.Count - 1];

                        var points = _spectral.RuotaIntensità(stat.Bande.Count, RangeValori);

                        // The matrix is taken only when RuotaIntensità returns exactly one.
                        if (points?.Count == 1)
                        {
                            _intensità = points[0];
                        }
                    }
                }
            }
        }

        protected override void VLineDragged( int key, bool isModified = true, string vistaId = null )
        {
            BaseLogged.log.Debug( "Begin" );
            try
            {               
                if( VerticalCursors?.ContainsKey( key ) ?? false )
                {               

                    var gps = GetPointNearestX( key, out int precisionX );                    
                    // GetPointNearestX returns one point per band, or an empty list for a cursor
                    // outside the data, so this check skips updates out of range.
                    if (gps?.Count == _statistica.Bande.Count )
                    {
                        // pointX is the column's right edge, so subtracting half a step snaps the
                        // cursor to the column centre.
                        VerticalCursors[key].X = gps[0].pointX - _stepX / 2;
                        _mainVM.ComandiGrafici.SetVCursorPosition( gps, precisionX, true, key, isModified );
                        Control.Render( false );

                        var statDettaglio = GetDettaglio(gps[0].pointIndex);
                        // The detail caption treats the right edge, rounded to the second, as the
                        // period end and subtracts TimeRange to get its start.
                        var dateString = DateTime.FromOADate(gps[0].pointX).RoundToSecond();
                        var start = dateString - (_statistica.Parameters.TimeRange ?? TimeSpan.Zero);
                        var startDate = start.ToString("dd/MM/yyyy HH:mm:ss") + " - " + dateString.ToString("dd/MM/yyyy HH:mm:ss");

                        _window.DistribuzioneDettaglioSingolo.DrawDettaglio( statDettaglio, startDate );
                    }
                }
            }
            catch ( Exception ex )
            {
                BaseLogged.log.Error( ex );
            }
            BaseLogged.log.Debug( "End" );
        }

        protected override void HLineDragged( int key )
        {
            if (HorizontalCursors?.ContainsKey(key) ?? false)
            {
                // The cursor is clamped to the band range and snapped to its band centre before
                // the base handler and view model see it: Y 7.9 becomes band 7 at 7.5, and Y −0.3
                // truncates to band 0.
                int bandIndex = Convert.ToInt32(Math.Truncate( HorizontalCursors[key].Y));

                if (bandIndex < 0)
                {
                    bandIndex = 0;
                }
                if (bandIndex >= _statistica.Bande.Count)
                {
                    bandIndex = _statistica.Bande.Count - 1;
                }

                if (0 <= bandIndex && bandIndex < _statistica.Bande.Count)
                {
                    HorizontalCursors[key].Y = bandIndex + 0.5;

                }

                base.HLineDragged( key );
                // The view model receives the band's frequency value, not its row index.
                _mainVM.ComandiGrafici.SetHCursorPosition( 0, _statistica.Bande[bandIndex], false, key, "", false );
                

                // The chosen band's levels across all periods are drawn as a time history together
                // with the full band list.
                var spectral = GetTimeHistory(bandIndex);

                var ripOctaveView = new OctaveMeasureDoc
                {
                    bands = _statistica.Bande,
                    auxiliaryPond = "0"
                };
                _window.DistribuzioneDettaglioDoppio.DrawDettaglioOrizzontale( spectral, ripOctaveView, _statistica.Bande[bandIndex] );

                Control.Render( false );
            }
        }

        /// <summary>
        /// Rebuilds one band's time history from the matrix: one sample per column, timestamped at
        /// _minX + i·_stepX rounded to the TimeRange period, valued from the band's reversed row.
        /// TimeRange must have a value, as it is read before the try block.
        /// </summary>
        TimeHistory GetTimeHistory( int bandIndex )
        {
            BaseLogged.log.Debug( "Begin" );

            var spectral = new TimeHistory( _intensità.GetLength( 1) )
            {
                Period = _statistica.Parameters.TimeRange.Value.TotalMilliseconds
            };
            int row = (_intensità.GetLength(0) - 1) - bandIndex;
            try
            {
                double start = _minX;

                for( int i = 0; i < spectral.Count; i++ )
                {
                    spectral.Timestamps[i] = DateTime.FromOADate( start + _stepX * i ).RoundToMilliSecond( spectral.Period );

                    spectral.Values[i] = new double[1];
                    spectral.Values[i][0] = _intensità[row, i];
                }
            }
            catch( Exception ex )
            {
                BaseLogged.log.Error( ex );
            }
            BaseLogged.log.Debug( "End" );
            return spectral;
        }

        /// <summary>
        /// Builds a one-period spectral statistic for the single-detail view: each band's value at
        /// pointIndex under the selected percentile, with the percentile list reduced to that one;
        /// if no percentile is selected or found, the band entries stay null.
        /// </summary>
        AnalisiStatisticaResult GetDettaglio( int pointIndex )
        {
            var statDettaglio = new AnalisiStatisticaResult
            {
                Type = StatisticType.SPECTRAL,
                Bande = _statistica.Bande,
                SpectralEntries = new double[_statistica.Bande.Count][],
                Parameters = new StatisticParameters (_statistica.Parameters)
            };
            if (_mainVM.VistaStatAttiva?.PercentiliPerPeriodo != null)
            {
                if (_mainVM.ComandiGrafici.PercentilePerPeriodoSelected.HasValue)
                {
                    int percentileIndex = (_mainVM.VistaStatAttiva?.PercentiliPerPeriodo.IndexOf(_mainVM.ComandiGrafici.PercentilePerPeriodoSelected.Value) ?? -1);

                    if (0 <= percentileIndex && percentileIndex < _statistica.SpectralAnalysisPerPeriod.Count)
                    {
                        statDettaglio.Parameters.Percentili = new List<double>() { _statistica.Parameters.Percentili[percentileIndex] };
                        for (int i = 0; i < _statistica.Bande.Count; i++)
                        {
                            statDettaglio.SpectralEntries[i] = new double[] {
                                _statistica.SpectralAnalysisPerPeriod[percentileIndex].Values[pointIndex][i] };
                        }
                    }

                }
            }
            return statDettaglio;
        }

        protected override List<GraphicPoint> GetPointNearestX( int key, out int pointPrecisionX )
        {
            var gps = new List<GraphicPoint>();
            pointPrecisionX = 0;
            try
            {
                if( VerticalCursors?.ContainsKey( key ) ?? false )
                {
                    /// azioni su cursore
                    double verticalPositionX = VerticalCursors[key].X;
                    if (_minX <= verticalPositionX && verticalPositionX <= _maxX)
                    {
                        // The nearest position gives the column index the cursor lies in and that
                        // column's right edge.
                        var position = GetNearestPosition(verticalPositionX);

                        for (int i = 0; i < _statistica.Bande.Count; i++)
                        {
                            // Points are listed in band order, so rows are read from the bottom of
                            // the matrix up.
                            int yValueIndex = (_statistica.Bande.Count - 1) - i;
                            gps.Add(new GraphicPoint(position.x,
                                                     _intensità[yValueIndex, position.pointIndex],
                                                     position.pointIndex,
                                                     _statistica.Bande[i].ToString()));
                        }

                    }
                }
            }
            catch( Exception ex )
            {
                BaseLogged.log.Error( ex );
            }
            return gps;
        }

       

        /// <summary>
        /// Truncates the offset from _minX to a column index; the returned X is that column's
        /// start, rounded to the TimeRange period, plus one step. With a one-minute step and _minX
        /// at 10:00, X at 10:02:30 gives index 2 and 10:03.
        /// </summary>
        private (double x, int pointIndex) GetNearestPosition(double x)
        {
            double position = Math.Truncate((x - _minX) / _stepX);
            return ((DateTime.FromOADate(_minX + position * _stepX).RoundToMilliSecond(_statistica.Parameters.TimeRange.Value.TotalMilliseconds)).ToOADate() + _stepX, Convert.ToInt32(position));
        }
       

        /// <summary>
        /// Splits the range into ceil(range / width) classes, clipping the last to the range end,
        /// and spreads colour indices evenly over 0–255: 40 to 80 in steps of 10 gives four classes
        /// coloured at 0, 85, 170 and 255.
        /// </summary>
        private IList<ColorIntensity> GetColorIntensities( Intervallo<double> intervalloComplessivo, double ampiezzaClassi )
        {
            int numeroClassi = (int) Math.Ceiling((intervalloComplessivo.End - intervalloComplessivo.Start) / ampiezzaClassi);
            var colorIntensities = new List<ColorIntensity>();

            int stepColor = (int)Math.Truncate(255.0 / (numeroClassi - 1));            

            for (int i = 0; i < numeroClassi; i++)
            {
                colorIntensities.Add(new ColorIntensity
                {
                    Range = new Intervallo<double> { Start = intervalloComplessivo.Start + i * ampiezzaClassi, End = (intervalloComplessivo.Start + (i + 1) * ampiezzaClassi <= intervalloComplessivo.End ? (intervalloComplessivo.Start + (i + 1) * ampiezzaClassi) : intervalloComplessivo.End) },
                    Color = GetIntensityColor( (byte) ( i * stepColor ) )
                });
            }

            return colorIntensities;
        }

        /// <summary>
        /// Samples the default Viridis map at the given byte position.
        /// </summary>
        private Color GetIntensityColor (byte index)
        {
            return _colorMapDef.GetColor(index);
        }      

        protected override int ViewVerticalCursor( bool show, int id = -1, object objInitialPosition = null, System.Drawing.Color? color = null, bool enableDrag = true )
        {
            int ret = id;
            try
            {
                ret = base.ViewVerticalCursor( show, id, objInitialPosition, color, enableDrag );
                // A draggable new cursor is processed at once as if dragged, so it snaps to a
                // column centre and fills the detail view.
                if (enableDrag)
                {
                    VLineDragged( ret );
                }
            }
            catch( Exception ex )
            {
                BaseLogged.log.Error( ex );
            }
            return ret;
        }

        private ScottPlot.Drawing.Colormap GetColorMap(double minIntensity, double maxIntensity)
        {
            Intervallo<double> intervalloComplessivo = new Intervallo<double>()
            {
                Start = minIntensity,
                End = maxIntensity
            };

            // Classes here are 10 units wide, independent of Ampiezza.
            var colorIntensities = GetColorIntensities(intervalloComplessivo, 10).ToList();

            var colorMap = new ScottPlot.Drawing.Colormap(new CustomColorMap(colorIntensities));
            var colorbar = PlotCtl.AddColorbar(colorMap);
            colorbar.MinValue = minIntensity;
            colorbar.MaxValue = maxIntensity;

            // Each class gets a tick at i / count along the colorbar, labelled minIntensity +
            // i·Ampiezza: four classes from 40 give ticks at 0, 0.25, 0.5 and 0.75 labelled 40,
            // 50, 60 and 70.
            double step = 1.0 / colorIntensities.Count;
            var positions = new double[colorIntensities.Count].Select((f, i) => i * step).ToArray();
            var labels = new double[colorIntensities.Count].Select((l, i) => (minIntensity + i*Ampiezza).ToString()).ToArray();

            colorbar.SetTicks(positions, labels);

            return colorMap;

        }


    }
}
