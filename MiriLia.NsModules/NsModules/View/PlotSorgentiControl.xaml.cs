using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.View
{
    /// <summary>The sources of a view drawn as bars over their intervals, under the plot that owns them.</summary>
    public partial class PlotSorgentiControl : UserControl
    {
        private int _righe;

        public PlotSorgentiControl()
        {
            InitializeComponent();
        }

        /// <summary>The plot the bars lie under: they take its time axis (its X, an OLE Automation date).</summary>
        public ScottPlott Owner { get; set; }

        /// <summary>Shows the sources over the same time window as the plot's axis xAxis.</summary>
        public void SynchSorgenti(ScottPlot.Renderable.Axis xAxis)
        {
            if (!xAxis.Dims.IsNan)
            {
                PlotSorgenti.Plot.SetAxisLimitsX(xAxis.Dims.Min, xAxis.Dims.Max);
                PlotSorgenti.Render();
            }
        }

        /// <summary>
        /// Draws each source of sorgenti on a row of its own, as bars in its colour over its intervals that fall in span
        /// (all when span is null), on the time axis of Owner; withClear the sources drawn before go first.
        /// </summary>
        public void DrawSorgenti(Dictionary<string, NsSorgente> sorgenti, IntervalloDateTime span, bool withClear)
        {
            var plot = PlotSorgenti.Plot;
            if (withClear)
            {
                plot.Clear();
                _righe = 0;
            }
            foreach (var sorgente in sorgenti.Values)
            {
                foreach (var i in sorgente.Sorgente.Intervalli.Where(i => span == null || (i.End > span.Start && i.Start < span.End)))
                    plot.AddLine(i.Start.ToOADate(), _righe + 0.5, i.End.ToOADate(), _righe + 0.5, sorgente.Color, 8);
                _righe++;
            }
            plot.SetAxisLimitsY(0, System.Math.Max(1, _righe));
            if (Owner != null)
                SynchSorgenti(Owner.PlotCtl.XAxis);
            PlotSorgenti.Render();
        }
    }
}
