using MiriLia.NsModules.Legacy;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The most disturbing period of each time slot and day of a measured parameter; its settings
    /// (ConfPeriodoMaggiorDisturboControl) choose the parameter and the slot (none: every slot of the
    /// project's standard). The table can be taken into the report (GetExcelTable, set by its view).
    /// </summary>
    public class PeriodoMaggiorRumoreVM : ViewModelBase
    {
        private NsMisuraView _parametroSelezionato;
        private List<PeriodoMaggiorRumore> _periodi = [];

        public PeriodoMaggiorRumoreVM(MainWindowViewModel mainVM)
        {
            MainVM = mainVM;
            Parametri = ParametriAnalisi.Elenca(mainVM.CurrentProject);
            _parametroSelezionato = ParametriAnalisi.Iniziale(Parametri, mainVM.MisuraSelected);
            Fasce = mainVM.CurrentProject?.Config?.NormativaDiRiferimento?.FasceOrarie ?? [];
        }

        public MainWindowViewModel MainVM { get; }
        public List<NsMisuraView> Parametri { get; }

        public NsMisuraView ParametroSelezionato
        {
            get => _parametroSelezionato;
            set { _parametroSelezionato = value; OnPropertyChanged(nameof(ParametroSelezionato)); OnPropertyChanged(nameof(CanAccept)); }
        }

        public List<FasciaOraria> Fasce { get; }
        public FasciaOraria FasciaSelezionata { get; set; }

        /// <summary>Length of the period looked for.</summary>
        public TimeSpan Durata { get; set; } = TimeSpan.FromHours(1);

        public bool CanAccept => ParametroSelezionato?.Misura != null;

        public string Parametro { get; private set; }

        public List<PeriodoMaggiorRumore> Periodi { get => _periodi; private set { _periodi = value; OnPropertyChanged(nameof(Periodi)); } }

        public Func<byte[]> GetExcelTable { get; set; }

        private RelayCommand _reportCommand;

        /// <summary>The button DefReportButton of its view: the table into the report, under the parameter's name.</summary>
        public RelayCommand ReportCommand => _reportCommand ??= new RelayCommand(_ =>
            MainVM.TabReport.AggiungiAlReport(GetExcelTable?.Invoke(), (s, t) => s.AggiungiPeriodoMaggiorRumore(t, Parametro)), _ => Periodi.Count > 0);

        /// <summary>Looks for the most disturbing period of the chosen parameter in the chosen slot (or in every slot).</summary>
        public void Calcola()
        {
            var misura = ParametriAnalisi.Caricata(ParametroSelezionato);
            Parametro = misura.Name;
            Periodi = PeriodoMaggiorRumore.Calcola(misura.MainTimeHistory, Durata, FasciaSelezionata != null ? [FasciaSelezionata] : Fasce);
        }

        private RelayCommand _timeHistoryNewViewCommand;
        private RelayCommand _timeHistoryActiveViewCommand;

        /// <summary>The buttons CreaTimeHistoryNewView and CreaTimeHistoryActiveView of its view.</summary>
        public RelayCommand TimeHistoryNewViewCommand => _timeHistoryNewViewCommand ??= new RelayCommand(_ => CreaTimeHistory(true), _ => Periodi.Count > 0);
        public RelayCommand TimeHistoryActiveViewCommand => _timeHistoryActiveViewCommand ??= new RelayCommand(_ => CreaTimeHistory(false), _ => Periodi.Count > 0 && MainVM.VistaAttiva2 != null);

        /// <summary>The samples of the parameter in each period found, drawn in a new view or the active one.</summary>
        private void CreaTimeHistory(bool nuovaVista)
        {
            var serie = ParametroSelezionato.Misura.MainTimeHistory;
            MainVM.MostraSerie(Periodi.Select(p =>
            {
                var th = serie.Filtra(p.Intervallo);
                th.Name = $"{Parametro} {p.Fascia} {p.Giorno:d}";
                return th;
            }).ToList(), nuovaVista, Parametro);
        }
    }
}
