using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The day-evening-night level of each source over a measured parameter (Analisi.AnalisiLden),
    /// with its levels per time slot; the table can be taken into the report (GetExcelTable, set by
    /// its view).
    /// </summary>
    public class LdenVM : ViewModelBase
    {
        public LdenVM(MainWindowViewModel mainVM, string parametro, TimeHistory misura, IEnumerable<Sorgente> sorgenti,
            List<FasciaOraria> fasce, IntervalloDateTime intervallo, List<IntervalloDateTime> maschere)
        {
            MainVM = mainVM;
            Risultati = sorgenti.Select(s => Analisi.AnalisiLden.Lden(fasce, misura, intervallo, parametro, s, Analisi.AnalisiSorgenti, UnitàDiMisura.dB, maschere)).ToList();
        }

        public MainWindowViewModel MainVM { get; }
        public List<LdenResult> Risultati { get; }
        public Func<byte[]> GetExcelTable { get; set; }
    }
}
