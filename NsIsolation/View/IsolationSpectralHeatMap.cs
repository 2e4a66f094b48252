/*
 * Spectral heat map for the isolation module that keeps the measurement it was built for and sends
 * axis defaults and vertical cursor drags to the base class's alternate handlers. After a vertical
 * drag, it raises a change notice for the cursors tab's CursorV0DT property so bound views
 * refresh.
 */
using MiriLia.Models;
using MiriLia.Modules.Plotter;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.View;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;
using System.Timers;
using System.Windows;
namespace MiriLia.NsModules.NsIsolation.View
{
	internal class IsolationSpectralHeatMap : ScottPlotSpectralHeatMapBase
	{
		Misura? _misura;
		public IsolationSpectralHeatMap(WpfPlot? control, SpectralColorMapVM? spectralVM, Misura? misura) : base(control, new MainPlotControl(), "", spectralVM)
		{
			this._misura = misura;
			this._mainVMBase = spectralVM?.MainVM;
		}


		public override void DefaultAxisLimit(UnitàDiMisura um)
		{
			base.DefaultAxisLimit2(um);
		}

		protected override void HLineDragged(int key)
		{
			base.HLineDragged(key);
		}

		protected override void VLineDragged(int key, bool isModified = true, string? vistaId = null)
		{
			base.VlineDragged2(key, isModified);
			// The notice is raised only when the main view model is an IsolationMainVM with a
			// cursors tab and a measurement was supplied.
			if(base._mainVMBase is IsolationMainVM ivm && ivm.IsolationCursoriTab != null && this._misura != null)
			{
				ivm.TabCursori.OnPropertyChanged(nameof(ivm.TabCursori.CursorV0DT));
			}
		}
	}
}
