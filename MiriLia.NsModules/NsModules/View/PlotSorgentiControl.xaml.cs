using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>The sources of a view drawn as bars over their intervals, under the plot that owns them.</summary>
    public partial class PlotSorgentiControl : UserControl
    {
        public PlotSorgentiControl()
        {
            InitializeComponent();
        }

        /// <summary>Shows the sources over the same time window as the plot's axis xAxis.</summary>
        public void SynchSorgenti(ScottPlot.Renderable.Axis xAxis)
        {
            if (!xAxis.Dims.IsNan)
            {
                PlotSorgenti.Plot.SetAxisLimitsX(xAxis.Dims.Min, xAxis.Dims.Max);
                PlotSorgenti.Render();
            }
        }
    }
}
