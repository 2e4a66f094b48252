/*
 * Plotter contract that draws spectral values with cursors and selects one band by integer index.
 */
using System.Collections.Generic;

using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public interface IPlotterSpectralDecay : IPlotter {

		/// <summary>
		/// By default the plot is cleared first and isMedium is true.
		/// </summary>
		public void DrawSpectrals(IEnumerable<SpectreValue> values, IEnumerable<NsCursor> cursori, bool clear = true, bool isMedium = true);

        public void SelectBand(int band);
    }
}
