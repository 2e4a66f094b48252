using System.Collections.ObjectModel;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// Settings of a statistical analysis (the parameter, the source, the class width, the slot length
    /// and the percentiles); the type names the layout of the tab that shows its results. Calcola runs
    /// it through Analisi.AnalisiStatistiche and keeps it on the parameter's document.
    /// </summary>
    public class ConfAnalisiStatisticaVM : ViewModelBase
    {
        public enum ConfStatisticaType
        {
            Std,
            ProfiloTemporale,
            Spectral,
            ProfiloSpectral,
        }

        private NsMisuraView _parametroSelezionato;
        private decimal _classRange = 1m;
        private TimeSpan _durataPeriodo = TimeSpan.FromHours(1);

        public ConfAnalisiStatisticaVM(MainWindowViewModel mainVM, ConfStatisticaType tipo)
        {
            MainVM = mainVM;
            Tipo = tipo;
            // The spectral analyses run on band measurements only, the others on levels (the engine reads a row's first value).
            Parametri = ParametriAnalisi.Elenca(mainVM.CurrentProject)
                .Where(p => p.IsTitolo || IsSpettrale == (p.Misura.Metadata is OctaveMeasureDoc)).ToList();
            _parametroSelezionato = ParametriAnalisi.Iniziale(Parametri, mainVM.MisuraSelected);
            Sorgenti = mainVM.CurrentProject?.Sorgenti.Where(s => !s.Maschera).ToList() ?? [];
            PercentiliVM = new PercentiliGridVM(mainVM)
            {
                Percentili = new ObservableCollection<PercentiliView>((mainVM.CurrentProject?.Config?.Percentili ?? []).Select(p => new PercentiliView { Level = p }))
            };
        }

        public MainWindowViewModel MainVM { get; }
        public ConfStatisticaType Tipo { get; }
        public bool IsSpettrale => Tipo == ConfStatisticaType.Spectral || Tipo == ConfStatisticaType.ProfiloSpectral;

        public string Nome { get; set; } = string.Empty;
        public List<NsMisuraView> Parametri { get; }

        public NsMisuraView ParametroSelezionato
        {
            get => _parametroSelezionato;
            set { _parametroSelezionato = value; OnPropertyChanged(nameof(ParametroSelezionato)); OnPropertyChanged(nameof(CanAccept)); }
        }

        /// <summary>The sources of the project; with none chosen the analysis covers the whole measurement.</summary>
        public List<NsSorgente> Sorgenti { get; }
        public NsSorgente SorgenteSelezionata { get; set; }

        /// <summary>Width of the level classes (dB).</summary>
        public decimal ClassRange { get => _classRange; set { _classRange = value; OnPropertyChanged(nameof(ClassRange)); OnPropertyChanged(nameof(CanAccept)); } }

        /// <summary>Length of the slots of the analyses in time.</summary>
        public TimeSpan DurataPeriodo { get => _durataPeriodo; set { _durataPeriodo = value; OnPropertyChanged(nameof(DurataPeriodo)); OnPropertyChanged(nameof(CanAccept)); } }

        public PercentiliGridVM PercentiliVM { get; }

        public bool CanAccept => ParametroSelezionato?.Misura != null && ClassRange > 0 && DurataPeriodo > TimeSpan.Zero;

        /// <summary>Runs the analysis and adds it to the statistical analyses of the parameter's document.</summary>
        public AnalisiStatistica Calcola()
        {
            var misura = ParametriAnalisi.Caricata(ParametroSelezionato);
            var documentId = misura.Document.Id;
            var sorgente = SorgenteSelezionata?.Sorgente ?? NsSorgente.GetSorgenteInteraMisura(misura.Intervallo);
            var nome = string.IsNullOrWhiteSpace(Nome) ? $"{sorgente.Name} [{misura.Name}]" : Nome;
            var pars = new StatisticParameters
            {
                ClassRange = ClassRange,
                TimeRange = DurataPeriodo,
                TimeHistories = [misura.MainTimeHistory],
                // Each percentile once, strictly between 0 and 100 (as the grid accepts them), ascending: the result's
                // Percentili come in that order and the spectral rows are named by these in turn.
                Percentili = PercentiliVM.Percentili.Select(p => p.Level).Where(l => 0 < l && l < 100).Distinct().Order().ToList(),
                IdMisura = misura.Id
            };
            var analisi = Tipo switch
            {
                ConfStatisticaType.ProfiloTemporale => CalcoloAnalisiStatistica.ProfiloTemporale(nome, pars, sorgente, misura.Name, documentId),
                ConfStatisticaType.Spectral => CalcoloAnalisiStatistica.Spettrale(nome, pars, sorgente, documentId, (OctaveMeasureDoc)misura.Metadata, misura.MainTimeHistory),
                ConfStatisticaType.ProfiloSpectral => CalcoloAnalisiStatistica.SpettraleNelTempo(nome, pars, sorgente, documentId, (OctaveMeasureDoc)misura.Metadata),
                _ => CalcoloAnalisiStatistica.Livelli(nome, pars, sorgente, documentId)
            };
            misura.Document.Analisi.Add(analisi);
            if (MainVM.CurrentProject != null)
                MainVM.CurrentProject.Status = ModifyStatus.Modificato;
            return analisi;
        }
    }
}
