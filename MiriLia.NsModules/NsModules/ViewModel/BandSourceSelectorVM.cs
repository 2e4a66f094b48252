using System.Collections.ObjectModel;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The bands of a spectral series that a source search watches, each with its activation and
    /// deactivation thresholds (columns "Value", "Attivazione", "Disattivazione").
    /// </summary>
    public class BandSourceSelectorVM : ViewModelBase
    {
        private readonly double _sogliaAttivazione;
        private readonly double _sogliaDisattivazione;

        public BandSourceSelectorVM(List<double> bande, BandsParameters parametri, double sogliaAttivazione, double sogliaDisattivazione)
        {
            Bande = bande;
            _sogliaAttivazione = sogliaAttivazione;
            _sogliaDisattivazione = sogliaDisattivazione;
            SelectorAnd = parametri?.SelectorAnd ?? false;
            Selettori = new ObservableCollection<BandSourceSelector>((parametri?.SoglieSuBanda ?? []).Select(s => new BandSourceSelector
            {
                Value = s.Value,
                Soglie = new Intervallo<double> { Start = s.Soglie.Start, End = s.Soglie.End }
            }));
        }

        public List<double> Bande { get; }
        public ObservableCollection<BandSourceSelector> Selettori { get; }
        /// <summary>True: every band must be active; false: any one.</summary>
        public bool SelectorAnd { get; set; }

        /// <summary>A band must be one of the series' bands and not watched twice; a threshold must be a level above 0.</summary>
        public bool IsValid(object value, string colonna, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (value is not double v)
                errorMessage = ResourceDictionaries.Utility.LoadString("ValoreNonValido");
            else if (colonna == "Value" && (!Bande.Contains(v) || Selettori.Count(s => s.Value == v) > 1))
                errorMessage = ResourceDictionaries.Utility.LoadString("BandaNonValida");
            else if (colonna != "Value" && v <= 0)
                errorMessage = ResourceDictionaries.Utility.LoadString("ValoreNonValido");
            return errorMessage.Length == 0;
        }

        /// <summary>The threshold an empty cell starts from: the search's own thresholds.</summary>
        public double GetInitialThreshold(string colonna) => colonna == "Disattivazione" ? _sogliaDisattivazione : _sogliaAttivazione;

        /// <summary>A deactivation threshold above the activation one is lowered to it; true when the row was changed.</summary>
        public bool GetValidSelector(object row)
        {
            if (row is BandSourceSelector s && s.Soglie.End > s.Soglie.Start)
            {
                s.Soglie.End = s.Soglie.Start;
                return true;
            }
            return false;
        }

        /// <summary>The search reads each watched band's column of the series by its place among the series' bands, so Bands holds them all.</summary>
        public BandsParameters GetBandsParameters() => new()
        {
            Bands = Bande,
            SoglieSuBanda = Selettori.ToList(),
            SelectorAnd = SelectorAnd
        };
    }
}
