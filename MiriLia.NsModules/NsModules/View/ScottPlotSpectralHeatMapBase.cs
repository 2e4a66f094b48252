using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;

namespace MiriLia.NsModules.View
{
    /// <summary>The spectral heat map of a colour map screen, fed by its SpectralColorMapVM.</summary>
    public class ScottPlotSpectralHeatMapBase : ScottPlotSpectralHeatMap
    {
        public ScottPlotSpectralHeatMapBase(ScottPlot.WpfPlot control, MainPlotControl window, string docId, ViewModel.SpectralColorMapVM spectralVM) : base(control, window, docId)
        {
            _spectralVM = spectralVM;
            // A zoom or pan of the map (mouse or axis settings) reaches its view model, which moves the sources bar with it (AxisChangedAction).
            control.AxesChanged += (s, e) => spectralVM.AxisChanged(PlotCtl.XAxis, PlotCtl.YAxis);
        }

        /// <summary>
        /// Draws again the spectra of the first measurement of the active view: its main series or, when the
        /// view model's series type says so, the series filtered by peak value (SpectralColorMapVM.FiltraSonogramma).
        /// </summary>
        public override void Refresh()
        {
            var tipo = (_spectralVM as ViewModel.SpectralColorMapVM)?.SelectedTipoMisura?.Tipo;
            var misura = _mainVM?.VistaAttiva?.FirstMisuraAssociata;
            if (tipo != null && misura?.Metadata is OctaveMeasureDoc omd)
                PlotSpectralHeatMap(tipo == TipoMisuraVisualizzataEnum.FiltroSpicco ? misura.FiltroSpiccoTimeHistory : misura.MainTimeHistory,
                    _mainVM.TabCursori.Cursori.Select(c => c.Internal), omd);
            else
                base.Refresh();
        }

        /// <summary>The band picked by the horizontal cursor becomes the profile's, and the profile is drawn again.</summary>
        protected override void HLineDragged(int key)
        {
            base.HLineDragged(key);
            _mainVM?.ComandiGrafici.OnPropertyChanged("FrequencySelected");
        }
    }
}
