using System.Collections.ObjectModel;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The events of a source on a measured parameter, with their levels (SEL, Leq...), and its
    /// LAeq,TR per day and time slot of the project's standard (NsLaeqTR).
    /// </summary>
    public class TabellaEventiVM : ViewModelBase
    {
        private Misura _misuraSelezionata;
        private ObservableCollection<NsLaeqTR> _laeqTRs = new();
        private List<NsSorgente> _sorgentiEvento = [];

        public TabellaEventiVM(MainWindowViewModel mainVM, NsSorgente sorgente)
        {
            MainVM = mainVM;
            Sorgente = sorgente;
            Misure = mainVM.CurrentProject.GetAllMisure(m => m.Metadata is not null and not OctaveMeasureDoc && m.MainTimeHistory != null);
            MisuraSelezionata = Misure.FirstOrDefault();
        }

        public MainWindowViewModel MainVM { get; }
        public NsSorgente Sorgente { get; }
        public List<Misura> Misure { get; }
        public List<IntervalloSorgente> Intervalli => Sorgente.IntervalliConLivelli;
        public bool IsMultiSorgente => MainVM.CurrentProject.Sorgenti.Count > 1;
        /// <summary>Updates a row of the events table (set by the view).</summary>
        public Action<int, IntervalloSorgente> UpdateTableEvent { get; set; }
        /// <summary>Brings an event into view (set by the view).</summary>
        public Action<IntervalloSorgente> ScrollToSelectedItem { get; set; }

        public Misura MisuraSelezionata
        {
            get => _misuraSelezionata;
            set { _misuraSelezionata = value; OnPropertyChanged(nameof(MisuraSelezionata)); Calcola(); }
        }

        public ObservableCollection<NsLaeqTR> LaeqTRs
        {
            get => _laeqTRs;
            set { _laeqTRs = value; OnPropertyChanged(nameof(LaeqTRs)); }
        }

        /// <summary>The other sources an event can be moved to.</summary>
        public List<NsSorgente> SorgentiEvento
        {
            get => _sorgentiEvento;
            set { _sorgentiEvento = value; OnPropertyChanged(nameof(SorgentiEvento)); }
        }

        public bool? WaitCursor(bool attesa) => MainVM.ComandiGrafici.WaitCursor(attesa);

        public void InitSorgenti(IntervalloSorgente intervallo) =>
            SorgentiEvento = MainVM.CurrentProject.Sorgenti.Where(s => s.Id != Sorgente.Id).ToList();

        private RelayCommand _separaEventoCommand;

        /// <summary>
        /// The event given (an IntervalloSorgente) taken out of the source into a new source, named in the
        /// SeparaSorgenteView dialog (with the source's description and settings when linked to it).
        /// </summary>
        public RelayCommand SeparaEventoCommand => _separaEventoCommand ??= new RelayCommand(p =>
        {
            var evento = (IntervalloSorgente)p;
            var vm = new SeparaSorgenteVM(MainVM, $"{Sorgente.Name} 2");
            if (new View.SeparaSorgenteView(vm).ShowDialog(System.Windows.Application.Current.MainWindow, MainVM) != true)
                return;
            var nuova = vm.CollegaToOriginale ? new Sorgente(Sorgente.Sorgente) : new Sorgente();
            (nuova.Id, nuova.Name, nuova.Intervalli) = (Guid.NewGuid().ToString(), vm.NuovoNome, [evento.Internal]);
            Sorgente.Sorgente.Intervalli.Remove(evento.Internal);
            MainVM.AggiungiSorgente(nuova);
            Calcola();
        }, p => p is IntervalloSorgente);

        /// <summary>The levels of each event on the chosen parameter and the LAeq,TR per day and slot.</summary>
        private void Calcola()
        {
            if (_misuraSelezionata == null)
                return;
            // The samples of a measurement not shown yet are read first.
            _misuraSelezionata.LoadTimeHistory();
            Sorgente.SetLivelliIntervalli(_misuraSelezionata);
            // The source's Leq over the whole measurement (the table's Leq column).
            if (_misuraSelezionata.MainTimeHistory.Count > 0)
                Analisi.AnalisiSorgenti.SetLivelli(new Interfaces.SetLivelliParameters(Sorgente.Sorgente, _misuraSelezionata.Metadata?.parameter, _misuraSelezionata.Id,
                    _misuraSelezionata.MainTimeHistory.Period, UnitàDiMisura.dB, [], null, null, false, null, _misuraSelezionata.MainTimeHistory, true));
            var normativa = Configurator.Instance.MainSettings2.NormativaInUso = MainVM.CurrentProject.Config.NormativaDiRiferimento ?? new Normativa();
            LaeqTRs = new ObservableCollection<NsLaeqTR>
            {
                new NsLaeqTR
                {
                    Sorgente = Sorgente,
                    Misura = _misuraSelezionata,
                    LaeqTRPerSorgente = new NsLaeqTRPerSorgente { Date = NsLaeqTR.LaeqTRPerPeriodo(normativa, Sorgente) }
                }
            };
            OnPropertyChanged(nameof(Intervalli));
        }
    }
}
