using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The settings of an automatic source search on a measured series (thresholds, durations,
    /// watched bands) and the search itself (Analisi.AnalisiSorgenti.GetSources).
    /// </summary>
    public class ConfRicercaSorgentiAutoVM : ViewModelBase
    {
        public ConfRicercaSorgentiAutoVM(MainWindowViewModel mainVM, SourceParameters parametri, List<double> bande)
        {
            MainVM = mainVM;
            Parametri = new SourceParameters(parametri);
            BandSelector = new BandSourceSelectorVM(bande, parametri.BandsParameters, parametri.SoglieAttivazione.Start, parametri.SogliaDisattivazione);
        }

        public MainWindowViewModel MainVM { get; }
        public SourceParameters Parametri { get; }
        public BandSourceSelectorVM BandSelector { get; }
        public bool CanAccept => !string.IsNullOrEmpty(Parametri.SorgenteName) && !string.IsNullOrEmpty(Parametri.MisuraPrincipale);

        public SourceParameters GetParameters()
        {
            Parametri.BandsParameters = BandSelector.GetBandsParameters();
            return Parametri;
        }

        /// <summary>The source found in the document with these settings (null when none).</summary>
        public Sorgente Cerca(string documentId) => Analisi.AnalisiSorgenti.GetSources(documentId, GetParameters());
    }
}
