using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// A detail pane of a statistics plot in a MainPlotControl: the spectrum of one slot under a vertical
    /// cursor (DrawDettaglio) or the levels of one band in time under a horizontal one (DrawDettaglioOrizzontale).
    /// </summary>
    public partial class DistribuzioneDettaglioControl : UserControl
    {
        public DistribuzioneDettaglioControl()
        {
            InitializeComponent();
        }

        /// <summary>The plot control that holds the pane.</summary>
        private MainPlotControl Window
        {
            get
            {
                DependencyObject elemento = this;
                while (elemento != null && elemento is not MainPlotControl)
                    elemento = LogicalTreeHelper.GetParent(elemento);
                return elemento as MainPlotControl;
            }
        }

        /// <summary>The percentiles of each band of a spectral statistic, titled (e.g. with the slot).</summary>
        public void DrawDettaglio(AnalisiStatisticaResult statistica, string titolo)
        {
            Plot.Plot.Clear();
            new ScottPlotStatisticSpectral(Plot, Window, statistica) { XAxisLabel = titolo }.Statistica(statistica, Window?.ViewModel);
            Plot.Render();
        }

        /// <summary>The levels of band (a band of the spectra of omd) in each slot of serie.</summary>
        public void DrawDettaglioOrizzontale(TimeHistory serie, OctaveMeasureDoc omd, double banda)
        {
            Plot.Plot.Clear();
            Plot.Plot.AddScatterStep(serie.Timestamps.Select(t => t.ToOADate()).ToArray(), serie.Values.Select(v => v[0]).ToArray(), label: $"{banda} Hz");
            Plot.Plot.XAxis.DateTimeFormat(true);
            Plot.Plot.Title($"{banda} Hz");
            Plot.Render();
        }
    }
}
