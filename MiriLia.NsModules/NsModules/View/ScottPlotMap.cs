using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;
using ScottPlot.Plottable;
using ScottPlot.Renderable;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Overview map of a measurement: the whole time history, with the window that each detail
    /// plot (Detail, by measurement id) shows marked on it. A plot that is not a detail of the map
    /// (the spectral profile under its heat map) follows the time axis it is given instead.
    /// </summary>
    public class ScottPlotMap : ScottPlott
    {
        private readonly Dictionary<string, HSpan> _finestre = new Dictionary<string, HSpan>();

        public ScottPlotMap(ScottPlot.WpfPlot control, MainPlotControl window, string docId = "") : base(control, window, docId)
        {
        }

        /// <summary>True when the map takes its data from a statistics view.</summary>
        public bool FromStatistic { get; set; }

        /// <summary>True once the map has drawn its time history.</summary>
        public bool Disegnato { get; private set; }

        /// <summary>The plots whose window the map marks, by measurement id.</summary>
        public Dictionary<string, ScottPlotBase> Detail { get; } = new Dictionary<string, ScottPlotBase>();

        /// <summary>
        /// Draws the whole time history th as series id (named ttipLabel, else parameter, else
        /// the series' name) under the title graphHeader (heatMapTitle without one); detail, when
        /// given, is the heat map whose time window the map marks.
        /// </summary>
        public void TimeHistory(TimeHistory th, string id, double period, string parameter = null, ScottPlotSpectralHeatMap detail = null, Color? color = null, List<Cursor> cursors = null, string ttipLabel = null, string graphHeader = null, string heatMapTitle = null)
        {
            _finestre.Clear();
            base.TimeHistory(th, id, ttipLabel ?? parameter ?? th.Name, cursors, period, _unitàDiMisura, true, color);
            var titolo = string.IsNullOrEmpty(graphHeader) ? heatMapTitle : graphHeader;
            if (!string.IsNullOrEmpty(titolo))
                PlotCtl.Title(titolo);
            if (detail != null)
                Detail[detail.Id] = detail;
            Disegnato = true;
        }

        /// <summary>
        /// Marks on the map the window xAxis shows, when plot id is one of its details; otherwise
        /// shows the same window.
        /// </summary>
        public void SynchMap(Axis xAxis, string id)
        {
            if (xAxis.Dims.IsNan)
                return;
            var key = Detail.ContainsKey(id) ? id : Detail.FirstOrDefault(d => d.Value.Id == id).Key;
            if (key != null)
            {
                if (!_finestre.TryGetValue(key, out var finestra))
                {
                    finestra = PlotCtl.AddHorizontalSpan(xAxis.Dims.Min, xAxis.Dims.Max, Color.FromArgb(60, Color.SteelBlue));
                    _finestre[key] = finestra;
                }
                finestra.X1 = xAxis.Dims.Min;
                finestra.X2 = xAxis.Dims.Max;
            }
            else
            {
                PlotCtl.SetAxisLimitsX(xAxis.Dims.Min, xAxis.Dims.Max);
            }
            Control.Render(false);
        }

        /// <summary>Shows the whole measurement again, on the map and on each detail plot.</summary>
        public void Reset()
        {
            PlotCtl.SetAxisLimits(_minX, _maxX, _minY, _maxY);
            Control.Render(false);
            foreach (var detail in Detail.Values)
                detail.SpostaAreaVisibile(_minX, _maxX);
        }
    }
}
