/*
 * Contract for one analysis of a building element. It holds the analysis id, the reverberation
 * view model, the source position, the active LevelsInternalTab and a link to the IsolationMainVM.
 * It also exposes reverberation values per band and takes a Decadimento.
 */
using System.Collections.Generic;

using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;

namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public interface IAnalisiAttiva {

        #region Public and internal properties

        /// <summary>
        /// Tempi di Riverberazione assegnata all'elemento
        /// </summary>
        public ReverbAnalisiVM Reverberation { get; set; }
        
        
        public SourcePosition PosizioneSorgente { get; set; }
        
        /// <summary>
        /// Identificativo di questa analisi
        /// </summary>
        public string Id { get; set; }
		
        /// <summary>
        /// Identificativo dell'elemento d'analisi
        /// </summary>
		public string BuildingElementId { get; }

		public LevelsInternalTab InternalTab { get; set; }

		public IsolationMainVM MainVM { get; set; }

        #endregion

        #region Public and internal fields, etc.

        public IEnumerable<BandWithName> GetBandsReverberation();

        public void SetDecadimento(Decadimento dec);

        #endregion
	}
}
