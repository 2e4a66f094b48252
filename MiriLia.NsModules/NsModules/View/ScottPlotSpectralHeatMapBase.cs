namespace MiriLia.NsModules.View
{
    /// <summary>The spectral heat map of a colour map screen, fed by its SpectralColorMapVM.</summary>
    public class ScottPlotSpectralHeatMapBase : ScottPlotSpectralHeatMap
    {
        public ScottPlotSpectralHeatMapBase(ScottPlot.WpfPlot control, MainPlotControl window, string docId, ViewModel.SpectralColorMapVM spectralVM) : base(control, window, docId)
        {
            _spectralVM = spectralVM;
        }
    }
}
