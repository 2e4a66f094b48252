using System.Collections.ObjectModel;
using MiriLia.NsModules.Legacy;
using MiriLia.NsUtility;
using MiriLia.NsUtility.Config;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The instruments of a measuring system, one row per kind of instrument: the sound level meter
    /// first, the others taking from it what they share with it (filters: maker, model and serial
    /// number; the meter's chain: its calibration certificate).
    /// </summary>
    public class StrumentazioneVM : ViewModelBase
    {
        private ObservableCollection<StrumentoMisurazione> _strumentazione = new();

        public StrumentazioneVM(MainWindowViewModel mainVM)
        {
            MainVM = mainVM;
        }

        public MainWindowViewModel MainVM { get; }

        public ObservableCollection<StrumentoMisurazione> Strumentazione
        {
            get => _strumentazione;
            set { _strumentazione = value; OnPropertyChanged(nameof(Strumentazione)); }
        }

        /// <summary>The instruments of the system (null: a blank set), copied.</summary>
        protected void SetStrumentazione(SistemiDiMisura sistema)
        {
            var esistenti = sistema?.StrumentiMisurazione ?? [];
            var vecchioFonometro = esistenti.FirstOrDefault(s => s.Strumento == StrumentazioneEnum.SoundLevelMeter);
            var fonometro = vecchioFonometro != null
                ? new StrumentoMisurazione(vecchioFonometro, null)
                : new StrumentoMisurazione(StrumentazioneEnum.SoundLevelMeter, string.Empty, null, ResourceDictionaries.Utility.LoadString(nameof(StrumentazioneEnum.SoundLevelMeter)));
            Strumentazione = new ObservableCollection<StrumentoMisurazione>(Enum.GetValues<StrumentazioneEnum>().Select(tipo =>
            {
                if (tipo == StrumentazioneEnum.SoundLevelMeter)
                    return fonometro;
                var vecchio = esistenti.FirstOrDefault(s => s.Strumento == tipo);
                return vecchio != null
                    ? new StrumentoMisurazione(vecchio, fonometro)
                    : new StrumentoMisurazione(tipo, string.Empty, fonometro, ResourceDictionaries.Utility.LoadString(tipo.ToString()));
            }));
        }
    }
}
