/*
 * Builds the starting choices for a time-history configuration from a SorgentiPerPeriodoVM. It
 * keeps only five level kinds from its levels, only the chosen sources that are not partial, and
 * all of its chosen measurements. Each Disponibili collection holds what can be picked, and each
 * Selezionati collection starts as a copy of it. CanAccept needs at least one selected item in
 * each group.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MiriLia.NsModules.ViewModel
{
    public class ConfTimeHistoryFromSorgentiPerPeriodoVM : ViewModelBase
    {
        #region Private

        private MainWindowViewModel _mainVM;

        #endregion Private

        #region Public

        public ObservableCollection<LivelliSorgente> LivelliDisponibili { get; set; } = new ObservableCollection<LivelliSorgente>();
        public ObservableCollection<LivelliSorgente> LivelliSelezionati { get; set; } = new ObservableCollection<LivelliSorgente>();

        public ObservableCollection<NsSorgente> SorgentiDisponibili { get; set; } = new ObservableCollection<NsSorgente>();
        public ObservableCollection<NsSorgente> SorgentiSelezionate { get; set; } = new ObservableCollection<NsSorgente>();

        public List<NsMisuraView> MisureDisponibili { get; set; } = new List<NsMisuraView>();
        public ObservableCollection<NsMisuraView> MisureSelezionate { get; set; } = new ObservableCollection<NsMisuraView>();

        #endregion Public

        #region Constructor

        public ConfTimeHistoryFromSorgentiPerPeriodoVM(MainWindowViewModel mainVM, SorgentiPerPeriodoVM spp)
        {
            _mainVM = mainVM;
            // The filter keeps Laeq, AS, AF, MxAF and MnAF in the order they appear in spp.Livelli
            // and drops every other level kind; if spp has none of these, both level lists are
            // empty and CanAccept stays false.
            LivelliDisponibili = new ObservableCollection<LivelliSorgente>(
                spp.Livelli.Where(l => l == LivelliSorgente.Laeq || l == LivelliSorgente.AS || l == LivelliSorgente.AF || l == LivelliSorgente.MxAF || l == LivelliSorgente.MnAF));
            // Each selected list is a separate collection that starts with every available item,
            // so removing an item from it leaves the matching available list unchanged.
            LivelliSelezionati = new ObservableCollection<LivelliSorgente>(LivelliDisponibili);

            // Sources whose Sorgente.IsPartial is true are left out of both lists.
            SorgentiDisponibili = new ObservableCollection<NsSorgente>(spp.SorgentiSelezionate.Where(s => !s.Sorgente.IsPartial));
            SorgentiSelezionate = new ObservableCollection<NsSorgente>(SorgentiDisponibili);

            MisureDisponibili = new List<NsMisuraView>(spp.MisureSelezionate);
            MisureSelezionate = new ObservableCollection<NsMisuraView>(MisureDisponibili);
        }

        public bool CanAccept => MisureSelezionate.Count > 0 && LivelliSelezionati.Count > 0 && SorgentiSelezionate.Count > 0;

        #endregion Constructor
    }
}
