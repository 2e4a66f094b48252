/*
 * Isolation-module map plot: wraps the given WpfPlot in a ScottPlotMap with a new MainPlotControl
 * and stores the isolation main view model in the base class field.
 */
using MiriLia.NsModules.View;
using MiriLia.NsUtility;
using ScottPlot;
using Rectangle = MiriLia.NsModules.NsIsolation.Model.Rectangle;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel;
using System.Drawing;
using MiriLia.NsModules.Db;
using MiriLia.Modules.Plotter;

namespace MiriLia.NsModules.NsIsolation.View
{
	public class IsolationPlotMap : ScottPlotMap
	{
		/// <summary>
		/// Costruisce un'istanza di IsolationPlotMap.
		/// </summary>
		public IsolationPlotMap(WpfPlot? control, IsolationMainVM? mainVM) : base(control, new MainPlotControl())
		{
			this._mainVMBase = mainVM;
		}
	}
}
