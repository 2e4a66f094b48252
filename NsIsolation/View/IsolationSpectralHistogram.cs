/*
 * Isolation-module spectral histogram: hands the plot, a new MainPlotControl, the globals plot and
 * the document id to ScottPlotSpectralHistogram, then stores the isolation main view model and the
 * histogram view model in base fields.
 */
using MiriLia.Models;
using MiriLia.Modules.Plotter;
using MiriLia.Modules.Plotter.Interface;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.View;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;

namespace MiriLia.NsModules.NsIsolation.View
{
	using Point = System.Windows.Point;

	/// <summary>
	/// Spettrogramma rappresenta dello spettro in frequenza ed ampiezza nel tempo
	/// </summary>
	public class IsolationSpectralHistogram : ScottPlotSpectralHistogram
	{
		public IsolationSpectralHistogram(WpfPlot? control, IsolationMainVM mainVM, WpfPlot? globals, SpectralHistogramVM? spectralVM, string docId = "")
			: base(control, new MainPlotControl(), globals, docId)
		{
			this._mainVMBase = mainVM;
			this._spectralVM2 = spectralVM;
		}


	}
}
