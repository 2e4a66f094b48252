/*
 * Spectral decay plotter that can also hide one spectral by id.
 */
namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public interface IPlotterSpectralHistogram : IPlotterSpectralDecay {
		public void HideSpectral(string spectralId);
	}
}
