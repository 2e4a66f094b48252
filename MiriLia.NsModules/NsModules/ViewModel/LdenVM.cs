using MiriLia.NsModules.Legacy;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The day-evening-night level of each source over a measured parameter (Analisi.AnalisiLden),
    /// with its levels per time slot. Its settings (LdenConfControl) choose the parameter, the source
    /// (none: every source of the project) and the standard whose slots apply. The table can be taken
    /// into the report (GetExcelTable, set by its view).
    /// </summary>
    public class LdenVM : ViewModelBase
    {
        private NsMisuraView _parametroSelezionato;
        private Normativa _normativaSelezionata;
        private List<LdenResult> _risultati = [];

        public LdenVM(MainWindowViewModel mainVM)
        {
            MainVM = mainVM;
            Parametri = ParametriAnalisi.Elenca(mainVM.CurrentProject, false);
            _parametroSelezionato = ParametriAnalisi.Iniziale(Parametri, mainVM.MisuraSelected);
            Sorgenti = mainVM.CurrentProject?.Sorgenti.Where(s => !s.Maschera).ToList() ?? [];
            Normative = Configurator.Instance.MainSettings2.Normative;
            _normativaSelezionata = mainVM.CurrentProject?.Config?.NormativaDiRiferimento ?? Normative.FirstOrDefault();
        }

        public MainWindowViewModel MainVM { get; }
        public List<NsMisuraView> Parametri { get; }

        public NsMisuraView ParametroSelezionato
        {
            get => _parametroSelezionato;
            set { _parametroSelezionato = value; OnPropertyChanged(nameof(ParametroSelezionato)); OnPropertyChanged(nameof(CanAccept)); }
        }

        public List<NsSorgente> Sorgenti { get; }
        public NsSorgente SorgenteSelezionata { get; set; }
        public List<Normativa> Normative { get; }

        public Normativa NormativaSelezionata
        {
            get => _normativaSelezionata;
            set { _normativaSelezionata = value; OnPropertyChanged(nameof(NormativaSelezionata)); OnPropertyChanged(nameof(CanAccept)); }
        }

        public bool CanAccept => ParametroSelezionato?.Misura != null && NormativaSelezionata != null;

        public List<LdenResult> Risultati { get => _risultati; private set { _risultati = value; OnPropertyChanged(nameof(Risultati)); } }

        public Func<byte[]> GetExcelTable { get; set; }

        private RelayCommand _reportCommand;

        /// <summary>The button DefReportButton of its view: the table into the report, under the parameter's name.</summary>
        public RelayCommand ReportCommand => _reportCommand ??= new RelayCommand(_ =>
            MainVM.TabReport.AggiungiAlReport(GetExcelTable?.Invoke(), (s, t) => s.AggiungiLden(t, ParametroSelezionato.Name)), _ => Risultati?.Count > 0);

        /// <summary>The Lden of the chosen source (or of each source) over the chosen parameter, by the chosen standard's slots.</summary>
        public void Calcola()
        {
            var misura = ParametriAnalisi.Caricata(ParametroSelezionato);
            var sorgenti = SorgenteSelezionata != null ? [SorgenteSelezionata] : Sorgenti;
            Risultati = sorgenti.Select(s => Analisi.AnalisiLden.Lden(NormativaSelezionata.FasceOrarie, misura.MainTimeHistory, misura.Intervallo, misura.Id,
                s.Sorgente, Analisi.AnalisiSorgenti, UnitàDiMisura.dB, [])).ToList();
        }
    }
}
