using MiriLia.NsModules.Legacy;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility.Config;
using Utility = MiriLia.NsModules.ResourceDictionaries.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// Edits a copy of a measuring system, so changes reach the original only when the caller takes
    /// Sistema back.
    /// </summary>
    public class ConfStrumentazioneVM : StrumentazioneVM
    {
        #region ctor

        /// <summary>
        /// ctor. Crea una copia del sistema di misura ricevuto, inizializza
        /// la lista delle suddivisioni temporali e la strumentazione, e assegna
        /// al sistema copiato la lista degli strumenti di misurazione.
        /// </summary>
        /// <param name="sistema">Sistema di misura su cui creare la view</param>
        public ConfStrumentazioneVM(MainWindowViewModel mainVM, SistemiDiMisura sistema) : base(mainVM)
        {
            if (sistema != null)
            {
                // With a null argument the default empty system from the property initialiser is
                // kept.
                Sistema = new SistemiDiMisura(sistema);
            }
            InitSuddivisioniTemporali();

            // SetStrumentazione receives the original system rather than the copy; the copy then
            // gets the resulting instrument list.
            SetStrumentazione(sistema);
            Sistema.StrumentiMisurazione = Strumentazione.ToList();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// A system must have a name; the Name setter refreshes this flag.
        /// </summary>
        public bool CanAccept => !string.IsNullOrEmpty(Sistema.Name);

        public string Name
        {
            get => Sistema.Name;
            set { Sistema.Name = value; OnPropertyChanged(nameof(Name)); OnPropertyChanged(nameof(CanAccept)); }
        }

        public double LivelloCalibrazione
        {
            get => Sistema.LivelloCalibrazione;
            set { Sistema.LivelloCalibrazione = value; OnPropertyChanged(nameof(LivelloCalibrazione)); }
        }

        public double LivelloCorrezione
        {
            get => Sistema.LivelloCorrezione;
            set { Sistema.LivelloCorrezione = value; OnPropertyChanged(nameof(LivelloCorrezione)); }
        }

        public SistemiDiMisura Sistema { get; private set; } = new SistemiDiMisura();

        public List<SuddivisioniTemporali> SuddivisioniTemporali { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Metodo che effettua il caricamento degli elementi
        /// dell'enummeratore SuddivisioniTemporaliEnum nella lista di 
        /// elementi di tipo SuddivisioniTemporali che poi sarà utilizzata come
        /// sorgente della ComboBox di selezione appropriata
        /// </summary>
        private void InitSuddivisioniTemporali()
        {
            // Ottengo l'array di elementi di tipo SuddivisioniTemporaliEnum
            Array enumValues = Enum.GetValues(typeof(SuddivisioniTemporaliEnum));
            // Inizializzo la lista di suddivisioni
            SuddivisioniTemporali = new List<SuddivisioniTemporali>();

            // Ciclo su tutti gli elementi dell'array
            foreach (var e in enumValues)
            {
                // controllo il tipo
                if (e is SuddivisioniTemporaliEnum enumValue)
                {
                    // Recupero l'attributo del valore dell'enumeratore
                    if (enumValue.GetAttributeOfType<DescriptionAttribute>() is DescriptionAttribute description)
                    {
                        // Setto l'elemento presente nell'enummeratore nella nuova lista
                        SuddivisioniTemporali.Add(new SuddivisioniTemporali(enumValue, Utility.LoadString(description.Description)));
                    }
                }
            }
        }
        #endregion

        #region Commands

        private RelayCommand _DurataCertificatoChangedCommand;

        public RelayCommand DurataCertificatoChangedCommand
        {
            get
            {
                if (_DurataCertificatoChangedCommand == null)
                {
                    _DurataCertificatoChangedCommand = new RelayCommand(DurataCertificatoChangedCommand_Execute, DurataCertificatoChangedCommand_CanExecute);
                }

                return _DurataCertificatoChangedCommand;
            }
        }

        /// <summary>
        /// Only a sound level meter propagates its certificate duration and unit to every
        /// instrument in the sound level meter chain, keeping the chain's certificates in step.
        /// </summary>
        private void DurataCertificatoChangedCommand_Execute(object obj)
        {
            if (obj is StrumentoMisurazione sonometro && sonometro.Strumento == StrumentazioneEnum.SoundLevelMeter)
            {
                var clicheMetri = Sistema.StrumentiMisurazione.Where(s => StrumentoMisurazione.SoundLevelMeterChain.Contains(s.Strumento));
                // Where never returns null, so only the count decides; an empty chain leaves
                // nothing to update.
                if (clicheMetri != null && clicheMetri.Count() > 0)
                {
                    foreach (var clicheMetro in clicheMetri)
                    {
                        clicheMetro.DurataCertificato = sonometro.DurataCertificato;
                        clicheMetro.DurataCertificatoUnit = sonometro.DurataCertificatoUnit;
                    }
                }
            }
        }

        private bool DurataCertificatoChangedCommand_CanExecute(object obj)
        {
            return true;
        }
        #endregion
    }
}
