/*
 * Builds a summary table of noise sources. The constructor reads the saved choice from the
 * settings and lists the project's sources that are neither audio nor masks. It also lists the
 * measurements that have non-octave metadata and a main time history. It preselects the saved ids
 * and computes at once. Calcola loads missing histories and turns each row from Righe into a
 * RiassuntoElement. Derived classes change rows, default levels and restored settings through the
 * virtual members.
 */
using System.Collections.ObjectModel;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The sources summary: for the chosen sources and measured parameters, the levels of each
    /// source (Analisi.AnalisiSorgenti.SetLivelli) as rows of RiassuntoElement. The choice is kept
    /// in the settings (by id) for the next time.
    /// </summary>
    public class RiassuntoSorgentiVM : ViewModelBase
    {
        private ObservableCollection<RiassuntoElement> _sorgenti = new();
        private RelayCommand _calcolaCommand;

        /// <summary>As read back from the settings.</summary>
        public RiassuntoSorgentiVM()
        {
        }

        public RiassuntoSorgentiVM(MainWindowViewModel mainVM, bool perPeriodo, List<LivelliSorgente> livelli)
        {
            MainVM = mainVM;
            UseForPeriodo = perPeriodo;
            var forms = Configurator.Instance.MainSettings2.FormsConfig;
            // perPeriodo picks which saved summary is read. Ripristina runs before the lists and
            // Calcola, so a derived class has its own saved settings in place when the rows are
            // first built.
            RiassuntoSorgentiVM salvato = perPeriodo ? forms.SorgentiPerPeriodo : forms.RiassuntoSorgenti;
            Ripristina(salvato);
            SorgentiDisponibili = mainVM.CurrentProject.Sorgenti.Where(s => !s.Sorgente.IsAudio && !s.Maschera).ToList();
            MisureDisponibili = mainVM.CurrentProject.GetAllMisure(m => m.Metadata is not null and not OctaveMeasureDoc && m.MainTimeHistory != null)
                .Select(m => new NsMisuraView(m.Id, m.Name) { Misura = m }).ToList();
            // With no saved summary, or no saved id list, the ?? true preselects every available
            // source; measurements below follow the same rule.
            SorgentiSelezionate = new(SorgentiDisponibili.Where(s => salvato?.SorgentiSelezionateId?.Contains(s.Id) ?? true));
            MisureSelezionate = new(MisureDisponibili.Where(m => salvato?.MisureSelezionateId?.Contains(m.Id) ?? true));
            // Levels come from the caller first, then from the saved summary, then from the
            // defaults.
            Livelli = livelli ?? salvato?.Livelli ?? LivelliPredefiniti;
            Calcola();
        }

        [JsonIgnore]
        public MainWindowViewModel MainVM { get; }
        [JsonIgnore]
        public bool UseForPeriodo { get; }
        [JsonIgnore]
        public List<NsSorgente> SorgentiDisponibili { get; } = [];
        [JsonIgnore]
        public ObservableCollection<NsSorgente> SorgentiSelezionate { get; set; } = new();
        [JsonIgnore]
        public List<NsMisuraView> MisureDisponibili { get; } = [];
        [JsonIgnore]
        public ObservableCollection<NsMisuraView> MisureSelezionate { get; set; } = new();
        /// <summary>
        /// Only these ids and Livelli, among this class's properties, escape JsonIgnore; the
        /// constructor uses the saved ids to preselect.
        /// </summary>
        public List<string> SorgentiSelezionateId { get; set; }
        public List<string> MisureSelezionateId { get; set; }
        /// <summary>The levels shown, in column order.</summary>
        public List<LivelliSorgente> Livelli { get; set; }

        [JsonIgnore]
        public ObservableCollection<RiassuntoElement> Sorgenti
        {
            get => _sorgenti;
            set { _sorgenti = value; OnPropertyChanged(nameof(Sorgenti)); }
        }

        [JsonIgnore]
        public RelayCommand CalcolaCommand => _calcolaCommand ??= new RelayCommand(_ => Calcola());

        /// <summary>
        /// The default columns when neither caller nor settings give levels; each read builds a new
        /// list.
        /// </summary>
        protected virtual List<LivelliSorgente> LivelliPredefiniti =>
        [
            LivelliSorgente.DurataComplessiva, LivelliSorgente.RipetizioniSorgente, LivelliSorgente.LAeP,
            LivelliSorgente.LAFMax, LivelliSorgente.IstanteLAFMax, LivelliSorgente.LAFMin, LivelliSorgente.IstanteLAFMin,
            LivelliSorgente.Percentili
        ];

        /// <summary>Takes back the settings of the summary last closed (none here).</summary>
        protected virtual void Ripristina(RiassuntoSorgentiVM salvato)
        {
        }

        /// <summary>The rows: the sources themselves (with their periods in SorgentiPerPeriodoVM).</summary>
        protected virtual IEnumerable<Sorgente> Righe() => SorgentiSelezionate.Select(s => new Sorgente(s.Sorgente));

        /// <summary>Computes the levels of each row on each chosen parameter.</summary>
        public void Calcola()
        {
            var misure = MisureSelezionate.Where(m => m.Misura != null).ToList();
            // Measurements whose history is not loaded or is empty are loaded first; any still
            // empty are left out of the parameters rather than failing.
            foreach (var m in misure.Where(m => !(m.Misura.MainTimeHistory?.Count > 0)))
                m.Misura.LoadTimeHistory();
            var parametri = misure.Where(m => m.Misura.MainTimeHistory?.Count > 0)
                .Select(m => (new RiassuntoParametro { Id = m.Id, Name = m.Name, Ponderazione = m.Misura.Metadata?.ponderation }, m.Misura.Metadata?.parameter, m.Misura.MainTimeHistory))
                .ToList();
            // Every row is computed against the same parameters with the project's percentiles.
            // The whole collection is replaced, so the change is raised once.
            Sorgenti = new(Righe().Select(s => RiassuntoElement.Calcola(s, parametri, MainVM.CurrentProject.Config.Percentili)).ToList());
        }
    }
}
