using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The most disturbing period of each time slot and day of a measured parameter; the table can
    /// be taken into the report (GetExcelTable, set by its view).
    /// </summary>
    public class PeriodoMaggiorRumoreVM : ViewModelBase
    {
        public PeriodoMaggiorRumoreVM(MainWindowViewModel mainVM, string parametro, TimeHistory serie, TimeSpan durata, List<FasciaOraria> fasce)
        {
            MainVM = mainVM;
            Parametro = parametro;
            Periodi = PeriodoMaggiorRumore.Calcola(serie, durata, fasce);
        }

        public MainWindowViewModel MainVM { get; }
        public string Parametro { get; }
        public List<PeriodoMaggiorRumore> Periodi { get; }
        public Func<byte[]> GetExcelTable { get; set; }
    }
}
