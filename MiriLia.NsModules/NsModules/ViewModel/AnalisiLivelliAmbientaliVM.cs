using System.Collections.ObjectModel;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The environmental levels report: for each chosen source and time slot of a measured
    /// parameter, its environmental and corrected levels (one LivelliAmbientaliReportVM each, the
    /// last one shown).
    /// </summary>
    public class AnalisiLivelliAmbientaliVM : ViewModelBase
    {
        public AnalisiLivelliAmbientaliVM(MainWindowViewModel mainVM)
        {
            MainVM = mainVM;
        }

        public MainWindowViewModel MainVM { get; }
        public ObservableCollection<LivelliAmbientaliReportVM> Reports { get; } = new();

        /// <summary>Adds the levels of each source in each slot of the standard over the measured parameter.</summary>
        public void Calcola(IEnumerable<Sorgente> sorgenti, MeasureDoc parametro, TimeHistory serie, Normativa normativa,
            List<IntervalloDateTime> maschere, bool bonusTempoParziale)
        {
            foreach (var sorgente in sorgenti)
                foreach (var fascia in normativa.FasceOrarie)
                    Reports.Add(new LivelliAmbientaliReportVM(MainVM, new CalcolaLivelloCorrettoParameters
                    {
                        s = sorgente,
                        md = parametro,
                        fo = fascia,
                        durataSorgente = Sorgente.DurataIntervalli(sorgente.Intervalli),
                        maschere = maschere,
                        loadedSerie = serie,
                        normativa = normativa,
                        bonusTempoParziale = bonusTempoParziale
                    }));
        }
    }
}
