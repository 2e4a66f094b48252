using System.IO;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The sources summary cut into consecutive periods (Sorgente.GetSorgentiMultiPeriodo): one row
    /// for each source as a whole, then one per period in which it is active. The levels of the
    /// periods can be drawn as time histories, in a new view or in the active one.
    /// </summary>
    public partial class SorgentiPerPeriodoVM : RiassuntoSorgentiVM
    {
        private RelayCommand _timeHistoryNewViewCommand;
        private RelayCommand _timeHistoryActiveViewCommand;

        /// <summary>As read back from the settings.</summary>
        public SorgentiPerPeriodoVM()
        {
        }

        public SorgentiPerPeriodoVM(MainWindowViewModel mainVM) : base(mainVM, true, null)
        {
        }

        /// <summary>Length of a period (default one hour).</summary>
        public TimeSpan Periodo { get; set; } = TimeSpan.FromHours(1);
        /// <summary>Periods in which the source is not active get a row too.</summary>
        public bool IncludiVuoti { get; set; }

        /// <summary>Opens the dialog that chooses what a time history of the periods shows; null when cancelled (set by the view).</summary>
        [JsonIgnore]
        public Func<MainWindowViewModel, SorgentiPerPeriodoVM, ConfTimeHistoryFromSorgentiPerPeriodoVM> ConfiguraTimeHistory { get; set; }
        /// <summary>Writes the table as a spreadsheet into the stream (set by the view).</summary>
        [JsonIgnore]
        public Action<Stream> GetExcelStreamFunc { get; set; }

        [JsonIgnore]
        public RelayCommand TimeHistoryNewViewCommand => _timeHistoryNewViewCommand ??= new RelayCommand(_ => CreaTimeHistory(true));
        [JsonIgnore]
        public RelayCommand TimeHistoryActiveViewCommand => _timeHistoryActiveViewCommand ??= new RelayCommand(_ => CreaTimeHistory(false));

        protected override List<LivelliSorgente> LivelliPredefiniti =>
            [.. base.LivelliPredefiniti, LivelliSorgente.Laeq, LivelliSorgente.MxAF, LivelliSorgente.MnAF];

        protected override void Ripristina(RiassuntoSorgentiVM salvato)
        {
            if (salvato is SorgentiPerPeriodoVM s)
                (Periodo, IncludiVuoti) = (s.Periodo, s.IncludiVuoti);
        }

        protected override IEnumerable<Sorgente> Righe() => SorgentiSelezionate.SelectMany(s =>
            s.Sorgente.GetSorgentiMultiPeriodo((int)Periodo.TotalMilliseconds, TimeUnit.Ms, IncludiVuoti, null, null, s.Name));

        /// <summary>Each chosen level of each chosen source on each chosen parameter along the periods, drawn in a new view or the active one.</summary>
        private void CreaTimeHistory(bool nuovaVista)
        {
            if (Sorgenti.Count == 0 || (!nuovaVista && MainVM.VistaAttiva2 == null))
                return;
            var conf = ConfiguraTimeHistory?.Invoke(MainVM, this);
            if (conf == null)
                return;
            var serie = new List<TimeHistory>();
            foreach (var misura in conf.MisureSelezionate)
                foreach (var sorgente in conf.SorgentiSelezionate)
                    foreach (var livello in conf.LivelliSelezionati)
                    {
                        var th = RiassuntoElement.SerieDeiPeriodi(Sorgenti, sorgente.Id, misura.Id, livello, Periodo.TotalMilliseconds);
                        th.Name = $"{sorgente.Name} - {misura.Name} - {livello}";
                        if (th.Count > 0)
                            serie.Add(th);
                    }
            MainVM.MostraSerie(serie, nuovaVista, $"{ResourceDictionaries.Utility.LoadString("PeriodoDiRiferimentoTitle")} {Periodo}");
        }
    }
}
