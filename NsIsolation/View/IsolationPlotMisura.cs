/*
 * Measurement plot for the isolation module that adds fixed layout presets, a time-formatted X
 * axis and a lookup of the masked zone under the mouse to ScottPlotMisura. MinimizePlot and
 * MaximizePlot set pixel paddings for the compact tile view and the full view. The axis-change
 * override blocks re-entry while the base handler runs.
 */
using MiriLia.Modules.Plotter;
using MiriLia.Modules.Plotter.Interface;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.View;
using ScottPlot;
using System;
using System.Linq;

namespace MiriLia.NsModules.NsIsolation.View
{
	using Rectangle = Model.Rectangle;

	internal class IsolationPlotMisura : ScottPlotMisura
	{
		/// <summary>
		/// True while the base axis handler runs, so axis changes raised during that call are
		/// ignored.
		/// </summary>
		private bool _onChangedAxis = false;

		/// <summary>
		/// Costruisce un'istanza di IsolationPlotMisura.
		/// </summary>
		public IsolationPlotMisura(WpfPlot? control, IsolationMainVM? mainVM, string docId = "") : base(control, new MainPlotControl(), docId)
		{
			this._mainVMBase = mainVM;
		}

		public void MinimizePlot()
		{
			this.PlotCtl.ManualDataArea(new PixelPadding(left: 45, right: 5, bottom: 20, top: 10));
			this.PlotCtl.Layout(null, null, 0, null, 5);
		}

		public void MaximizePlot()
		{
			this.PlotCtl.ManualDataArea(new PixelPadding(left: 50, right: 5, bottom: 50, top: 10));
		}

		internal void TimeAxis()
		{
			// X values are OLE Automation dates; labels show minutes, seconds and up to three
			// fraction digits.
			this.PlotCtl.XAxis.TickLabelFormat(x => DateTime.FromOADate(x).ToString("mm:ss,FFF"));
			this.Control.Render();
		}

		public string MouseOnMask()
		{
			string ret = String.Empty;
			(double Item1 , double Item2) coordintes = Control.GetMouseCoordinates();
			// The mouse X is read as an OA date, and the first masked zone whose interval contains
			// it wins; null zones or intervals never match, so the result is empty when no zone
			// matches.
			var mask = _zoneMascherate.FirstOrDefault(zm => zm?.Zona?.PointIn(DateTime.FromOADate(coordintes.Item1)) ?? false);
			if (mask != null)
			{
				ret = mask.SorgenteId ?? String.Empty;
			}
			return ret;
		}

		protected override void Control_AxesChanged(object? sender, EventArgs e)
		{
			if (!this._onChangedAxis)
			{
				this._onChangedAxis = true;
				base.Control_AxesChanged(sender, e);
				this._onChangedAxis = false;
			}
		}

	}
}
