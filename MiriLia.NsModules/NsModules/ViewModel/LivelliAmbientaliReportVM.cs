using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The environmental levels of a source in a time slot: LA, the corrected level LC with its
    /// impulsive, tonal and low-frequency terms, the tone and the impulses found
    /// (Analisi.AnalisiSorgenti.CalcolaLivelloCorretto).
    /// </summary>
    public class LivelliAmbientaliReportVM : ViewModelBase
    {
        private bool _isBusy;

        public LivelliAmbientaliReportVM(MainWindowViewModel mainVM, CalcolaLivelloCorrettoParameters pars)
        {
            MainVM = mainVM;
            Sorgente = pars.s;
            Fascia = pars.fo;
            RiepilogoTonali = Analisi.AnalisiSorgenti.CalcolaLivelloCorretto(pars);
        }

        public MainWindowViewModel MainVM { get; }
        public Sorgente Sorgente { get; }
        public FasciaOraria Fascia { get; }
        public RiepilogoLivelliAmbientali RiepilogoTonali { get; }

        /// <summary>Set while the tone of the summary is being shown on the spectrum.</summary>
        public bool IsBusy
        {
            get => _isBusy;
            set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); }
        }
    }
}
