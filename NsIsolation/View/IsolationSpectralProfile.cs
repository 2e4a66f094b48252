/*
 * Isolation-module spectral profile linked to a heat map. The heat map reaches the base only when
 * it is a ScottPlotSpectralHeatMap, otherwise as null. The main view model is taken from the
 * profile view model.
 */
using MiriLia.Models;
using MiriLia.Modules.Plotter;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.View;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;

namespace MiriLia.NsModules.NsIsolation.View
{
	using Color = System.Windows.Media.Color;
	using Point = System.Windows.Point;
	using Rectangle = Model.Rectangle;

	public class IsolationSpectralProfile : ScottPlotSpectralProfile
	{
		/// <summary>
		/// Costruisce un'istanza di IsolationSpectralProfile.
		/// </summary>
		public IsolationSpectralProfile(WpfPlot? control, ScottPlotSpectralHeatMapBase? spectralHM, SpectralProfileVM? spectralVM) :
			base(control, new MainPlotControl(), spectralHM as ScottPlotSpectralHeatMap, false)
		{
			this._spectralVM2 = spectralVM;
			this._mainVMBase = spectralVM.MainVM;
		}
	}
}
