using System.Collections.ObjectModel;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The environmental levels report: for each chosen source and time slot of a measured
    /// parameter, its environmental and corrected levels (one LivelliAmbientaliReportVM each, the
    /// last one shown). Its settings (ConfAnalisiLivelliAmbientaliControl) choose the parameter and
    /// the sources.
    /// </summary>
    public class AnalisiLivelliAmbientaliVM : ViewModelBase
    {
        public AnalisiLivelliAmbientaliVM(MainWindowViewModel mainVM)
        {
            MainVM = mainVM;
            Parametri = ParametriAnalisi.Elenca(mainVM.CurrentProject, false);
            _parametroSelezionato = ParametriAnalisi.Iniziale(Parametri, mainVM.MisuraSelected);
            SorgentiDisponibili = mainVM.CurrentProject?.Sorgenti.Where(s => !s.Maschera).ToList() ?? [];
        }

        private NsMisuraView _parametroSelezionato;

        public List<NsMisuraView> Parametri { get; }

        public NsMisuraView ParametroSelezionato
        {
            get => _parametroSelezionato;
            set { _parametroSelezionato = value; OnPropertyChanged(nameof(ParametroSelezionato)); OnPropertyChanged(nameof(CanAccept)); }
        }

        /// <summary>The sources of the project that can be chosen, and those chosen.</summary>
        public List<NsSorgente> SorgentiDisponibili { get; }
        public ObservableCollection<NsSorgente> SorgentiSelezionate { get; } = new();

        public bool CanAccept => ParametroSelezionato?.Misura != null && SorgentiSelezionate.Count > 0;

        /// <summary>Before the settings show: with none chosen yet, every source is.</summary>
        public void InitSorgentiSelezionate()
        {
            if (SorgentiSelezionate.Count == 0)
                foreach (var sorgente in SorgentiDisponibili)
                    SorgentiSelezionate.Add(sorgente);
            OnPropertyChanged(nameof(CanAccept));
        }

        public void SelezionaSorgente(NsSorgente sorgente)
        {
            if (!SorgentiSelezionate.Contains(sorgente))
                SorgentiSelezionate.Add(sorgente);
            OnPropertyChanged(nameof(CanAccept));
        }

        public void DeselezionaSorgente(NsSorgente sorgente)
        {
            SorgentiSelezionate.Remove(sorgente);
            OnPropertyChanged(nameof(CanAccept));
        }

        /// <summary>The levels of the chosen sources over the chosen parameter, in the slots of the project's standard.</summary>
        public void Calcola()
        {
            var misura = ParametriAnalisi.Caricata(ParametroSelezionato);
            Calcola(SorgentiSelezionate.Select(s => s.Sorgente), misura.Metadata, misura.MainTimeHistory,
                MainVM.CurrentProject.Config.NormativaDiRiferimento ?? new Normativa(), [], true, misura.Document?.SorgenteImpulsi?.Sorgente);
        }

        public MainWindowViewModel MainVM { get; }
        public ObservableCollection<LivelliAmbientaliReportVM> Reports { get; } = new();

        /// <summary>
        /// Adds the levels of each source in each slot of the standard where it has time over the measured parameter, with
        /// the impulsive-noise penalty of the slots where the impulses (of the impulse source given) repeat.
        /// </summary>
        public void Calcola(IEnumerable<Sorgente> sorgenti, MeasureDoc parametro, TimeHistory serie, Normativa normativa,
            List<IntervalloDateTime> maschere, bool bonusTempoParziale, Sorgente impulsi = null)
        {
            foreach (var sorgente in sorgenti)
            {
                sorgente.Impulsi = normativa.FasceOrarie.Select(f => ImpulsiSorgente.Penalità(sorgente, impulsi, f)).Where(i => i != null).ToList();
                foreach (var pars in normativa.FasceOrarie.Select(fascia => CalcolaLivelloCorrettoParameters.PerFascia(sorgente, parametro, fascia, serie, normativa, maschere, bonusTempoParziale)))
                    if (pars.durataSorgente > TimeSpan.Zero)
                        Reports.Add(new LivelliAmbientaliReportVM(MainVM, pars));
            }
        }
    }
}
