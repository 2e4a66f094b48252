/*
 * Draws a spectral statistic as stepped lines, one per percentile, with band index on X and level
 * on Y. Statistica reshapes the per-band entries into one series per percentile and draws them
 * through DrawSeries. It then registers each curve by percentile id for the results panel, labels
 * band centres and locks the axes to the autoscaled extent. Vertical cursors snap to band centres
 * and report each series' value there, while ShowHide toggles a curve by the id that keys it in
 * _barPlots.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MiriLia.NsModules.View
{
    public class ScottPlotStatisticSpectral : ScottPlotStatistic
    {
        public string XAxisLabel { get; set; } = string.Empty;
        protected override double FirstValueOffsetx { get => _scatter?.Xs.Min() ?? 0; }

        /// <summary>
        /// Step plots keyed by percentile id, read by ShowHide and GetPointNearestX.
        /// </summary>
        Dictionary<string, ScatterPlot> _barPlots = new Dictionary<string, ScatterPlot>();
        List<double> _bande = new List<double>();
        List<string> _bandeLabels;

        /// <summary>
        /// Level per band for each percentile, plus one repeated final value.
        /// </summary>
        double[][] _valuesBySeries;
        string[] _seriesNames;
        public ScottPlotStatisticSpectral(ScottPlot.WpfPlot control,
                                          MainPlotControl window,
                                          AnalisiStatisticaResult analisi,
                                          string docId = "")
                                  : base( control, window, new List<AnalisiStatisticaResult> { analisi }, docId )
        {
        }

        public override void Statistica( AnalisiStatisticaResult stat, MainWindowViewModel mainVM )
        {
            BaseLogged.log.Debug( "Begin" );
            try
            {
                _bande = stat.Bande;


                // Labels are built with the flag set only for fewer than 32 bands, whereas the
                // cursor formatter always passes true.
                var labels = SpectralVMBase.GetLabelView(_bande.Select(b => b.ToString()).ToArray(), _bande.Count < 32);

                _bandeLabels = labels.ToList();
                // The empty label pairs with the extra X position added below.
                _bandeLabels.Add(string.Empty);

                _seriesNames = stat.Parameters.Percentili.Select(p => $"L{p}").ToArray();

                _valuesBySeries = new double[stat.Parameters.Percentili.Count][];
                for (int i = 0; i < stat.Parameters.Percentili.Count; i++)
                {
                    // SpectralEntries holds one array per band with one value per percentile, so
                    // element i of each gives percentile i's curve.
                    var valueSeries = stat.SpectralEntries.Select(e => e[i]).ToList();
                    // A step plot needs a point after the last band to draw its final step, so the
                    // last value is repeated at X equal to the band count: three bands give Xs 0,
                    // 1, 2, 3.
                    valueSeries.Add(valueSeries[valueSeries.Count - 1]);

                    _valuesBySeries[i] = valueSeries.ToArray();
                }

                _barPlots.Clear();
                var xs = _bande.Select((b,i)=>(double)i).ToList();
                xs.Add(_bande.Count);

                _xs = xs.ToArray();
                DrawSeries(stat);
                // Each percentile's curve is a statistic of the tab (by its id), as the results panel lists and toggles them.
                foreach (var percentile in NsStatisticaView.FromSpectralAnalisi(stat, mainVM.TabRisultati))
                    Statistiche[percentile.Id] = percentile.Internal;

                // Labels go at X + 0.5, the middle of each step.
                var xPos = _xs.Select(x => x + 0.5).ToArray();
                PlotCtl.XTicks(xPos,_bandeLabels.ToArray());

                PlotCtl.Legend(true, ScottPlot.Alignment.UpperCenter);
                PlotCtl.XAxis.Label(Utility.LoadString( "SpectralStatisticsXLabel" ) );
                PlotCtl.XAxis2.Label(XAxisLabel);
                PlotCtl.YAxis.Label(Utility.LoadString( "SpectralStatisticsYLabel" ));

                ViewCursors();

                SetAxisLimits();


            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            BaseLogged.log.Debug( "End" );
        }
      

        public override string CursorPositionFormatter( string id, bool vertical, double arg )
        {
            var pos = arg.ToString();
            if( vertical ) 
            {
                // The truncated X is the band index.
                int band = Convert.ToInt32(Math.Truncate(arg));

                var bandeLabels = SpectralVMBase.GetLabelView(_bande.Select(b => b.ToString()).ToArray(), true).ToList();               
                pos = "S" + id + ": " + bandeLabels[band];
            }
            else
            {
                // Horizontal cursors show the level with one decimal.
                pos = $"S{id}: {arg.ToString( "N1" )}";
            }
           
            return pos;
        }

        internal override void ShowHide( string id, bool show )
        {
            if( _barPlots?.ContainsKey( id) ?? false )
            {
                _barPlots[id].IsVisible = show;
                Control.Render( false );
            }
        }

        /// <summary>
        /// Renders first so the plot autoscales, then reads those limits and fixes them as both
        /// view and outer limits, so panning stays within the drawn data; the final render applies
        /// them.
        /// </summary>
        void SetAxisLimits()
        {
            Control.Render( false );
            var axisLimits = PlotCtl.GetAxisLimits();
            _minX = axisLimits.XMin;
            _maxX = axisLimits.XMax;
            _minY = axisLimits.YMin;
            _maxY = axisLimits.YMax;

            PlotCtl.SetOuterViewLimits( _minX, _maxX, _minY, _maxY );

            PlotCtl.SetAxisLimitsX( _minX, _maxX );
            PlotCtl.XAxis.Dims.SetAxis( _minX, _maxX );

            PlotCtl.SetAxisLimitsY( _minY, _maxY );
            PlotCtl.YAxis.Dims.SetAxis( _minY, _maxY );
            Control.Render( false );
        }

        protected override List<GraphicPoint> GetPointNearestX( int key, out int precisionPointX )
        {
            List<GraphicPoint> gps = new List<GraphicPoint>();
            // Snaps the cursor to its band centre. Positions past the last band are clamped to it;
            // negative positions are clamped to the first band.
            int pos = Convert.ToInt32(Math.Truncate(VerticalCursors[key].X));
            if (pos >= _bande.Count)
            {
                pos = _bande.Count - 1;
            }
            if (pos < 0)
            {
                pos = 0;
            }
            VerticalCursors[key].X = pos + 0.5;
            // One point per drawn series; series i is matched to _seriesNames[i] by the order the
            // plots were added.
            for (int i = 0; i < _barPlots.Count; i++)
            {
                gps.Add(new GraphicPoint(x: _bande[pos],
                                         y: _barPlots.Values.ToList()[i].Ys[pos],
                                         pointIndex: pos,
                                         serie: _seriesNames[i]));
            }
            precisionPointX = 0;
            return gps;
        }

        protected override double GetVCursorDefPositionX( object objInitialPosition )
        {
            // The default is the first band's centre; a given band value maps to its index plus
            // 0.5, and a value not in the list gives −0.5.
            double ret = 0.5;
            if (objInitialPosition is double position)
            {
                ret = _bande.IndexOf( position ) + 0.5;
            }
            return ret;
        }

        protected override double GetHCursorDefPositionY( double? initialPosition )
        {
            return 0;
        }

        private void DrawSeries( AnalisiStatisticaResult stat )
        {
            // Outer limits are opened fully so autoscaling is not held by limits locked on an
            // earlier draw.
            PlotCtl.SetOuterViewLimits( double.NegativeInfinity, double.PositiveInfinity, double.NegativeInfinity, double.PositiveInfinity );
            if( stat.Color == null )
            {
                stat.Color = new List<Color>();
            }

            for( int i = 0; i < _valuesBySeries.Length; i++ )
            {                
                // A missing colour becomes Color.Empty, which passes null so ScottPlot picks one;
                // a missing or non-positive line weight falls back to 1.
                var seriesColor = stat.Color.Count > i ? stat.Color[i] : Color.Empty;

                int lineWeight = stat.LineWeight.Count > i && stat.LineWeight[i] > 0 ? stat.LineWeight[i] : 1;

                // A nonzero opacity replaces the colour's alpha.
                if (stat.Opacity.Count > i && stat.Opacity[i] != 0)
                {
                    seriesColor = Color.FromArgb(stat.Opacity[i], seriesColor.R, seriesColor.G, seriesColor.B);
                }
                var scatterPlot = PlotCtl.AddScatterStep(_xs, _valuesBySeries[i], seriesColor == Color.Empty ? (Color?)null : seriesColor, lineWidth: lineWeight, label: _seriesNames[i]);

                // The colour actually used is written back to the statistic so later draws keep
                // it.
                if (stat.Color.Count > i)
                {
                    stat.Color[i] = scatterPlot.Color;
                }
                else
                {
                    stat.Color.Add( scatterPlot.Color );
                }
                // Keys are the percentile id built from the statistic id and percentile value, the
                // same id ShowHide receives.
                _barPlots.Add( NsStatisticaView.GetIdPercentile( stat.Id, stat.Parameters.Percentili[i] ), scatterPlot );
            }
        }

        protected override void VLineDragged( int key, bool isModified = true, string vistaId = null )
        {
            // Passes only the key, so the base handler runs with its own defaults for the other
            // arguments.
            base.VLineDragged( key );
        }

    }
}
