/*
 * Plotter contract for the spectrum of one IndexEnum index. Beyond drawing the spectrum with
 * cursors, it can show reference curves and return the tick spacing.
 */
using System.Collections.Generic;

using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Indexes;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public interface IPlotterSpectralIndex : IPlotter {

        #region Public and internal properties

        public IndexEnum Index { get; set; }
        
        #endregion

        #region Public and internal methods

        /// <summary>
        /// Disegna il grafico dello spettro
        /// </summary>
        public void DrawSpectrals(IEnumerable<SpectreValue> values, IEnumerable<NsCursor> cursori, bool clear = true, bool isMedium = true);
        /// <summary>
        /// ReferenceViewEnum is a flags enum, so passing All shows both the reference and the
        /// shifted reference.
        /// </summary>
        public void ShowReference(ReferenceViewEnum referenceView);

        /// <summary>
        /// Returns the Y-axis spacing unless x is true.
        /// </summary>
        public double GetTicksSpace(bool x = false);

        #endregion

    }
}
