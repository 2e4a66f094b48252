/*
 * This view model holds the settings of a tonal-search dialog: a source, a peak value, a minimum
 * duration and a name. The constructor builds the source list from the main view model's available
 * sources. When the active view's first measure has an interval, it puts a whole-measure source
 * first. It then loads the saved settings through SetDefault and, when an id is given, selects the
 * requested source. Each change of source recomputes Intervalli and the header text. OnClose
 * stores the instance itself in the configurator, so its serialized properties become the next
 * defaults.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using MiriLia.NsUtility.Config;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriLia.NsModules.ViewModel
{
    public class ConfRicercaTonaliVM : ViewModelBase
    {
        #region Fields

        private MainWindowViewModel _mainVM;
        private int _valoreSpicco;
        private NsSorgente _sorgentiSelezionata;
        private string _name = string.Empty;
        private TimeSpan _durata = TimeSpan.FromTicks(0);
        private bool _useAllTimeStamps;
        private bool _ricalcola;

        #endregion

        #region Properties

        [JsonIgnore]
        public List<IntervalloDateTime> Intervalli { get; set; } = new List<IntervalloDateTime>();
        public string MainMeasureId { get; private set; } = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves _mainVM null and all values at their field defaults, for code such as the JSON
        /// deserializer that fills the properties afterwards.
        /// </summary>
        public ConfRicercaTonaliVM()
        { }

        public ConfRicercaTonaliVM(MainWindowViewModel mainVM, bool showFilters, bool showMinimi, string sorgenteId)
        {
            _mainVM = mainVM;
            ShowFilters = showFilters;
            ShowMinimi = showMinimi;

            // Each entry is the Internal of a source offered by the results tab.
            Sorgenti = mainVM.TabRisultati.SorgentiDisponibili.Select(sv => sv.Internal).ToList();
            if (null != mainVM?.VistaAttiva?.FirstMisuraAssociata?.Intervallo)
            {
                // Inserting at index 0 puts the whole-measure source first, so it is also the
                // Sorgenti[0] fallback in SetDefault.
                Sorgenti.Insert(0, NsSorgente.GetSorgenteInteraMisura2(mainVM.VistaAttiva.FirstMisuraAssociata.Intervallo));
            }
            SetIntervalli();

            // Empty when there is no active view.
            MainMeasureId = _mainVM.VistaAttiva?.FirstMisuraAssociata.Id ?? string.Empty;

            SetDefault();

            // Runs after SetDefault, so an explicit id overrides both the saved and the metadata
            // source. An id that matches nothing sets the selection to null, and Intervalli then
            // falls back to the whole measure.
            if (!string.IsNullOrEmpty(sorgenteId))
            {
                SorgenteSelezionata = Sorgenti.FirstOrDefault(s => s.Id == sorgenteId);
            }
        }
        #endregion

        #region Public Propperties

        [JsonIgnore]
        public MainWindowViewModel MainVM => _mainVM;
        [JsonIgnore]
        public bool CanAccept => (!ShowMinimi || (Durata > TimeSpan.FromTicks(0) && !string.IsNullOrEmpty(Name))) &&
                    (!ShowFilters || ValoreSpicco > 0);
        public bool ShowFilters { get; private set; }
        public bool ShowMinimi { get; private set; }
        public int ValoreSpicco
        {
            get => _valoreSpicco;
            set { _valoreSpicco = value; OnPropertyChanged(nameof(ValoreSpicco)); OnPropertyChanged(nameof(CanAccept)); }
        }

        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(nameof(Name)); OnPropertyChanged(nameof(CanAccept)); }
        }

        [JsonIgnore]
        public TimeHistory SerieDeiMinimi { get; set; }

        [JsonIgnore]
        public TimeSpan Durata
        {
            get => _durata;
            set { _durata = value; OnPropertyChanged(nameof(Durata)); OnPropertyChanged(nameof(CanAccept)); }
        }

        /// <summary>
        /// This is the serialized form of Durata, since Durata itself is ignored by JSON; 60 s is
        /// stored as 600,000,000 ticks. The setter writes the field directly and raises no change
        /// notification.
        /// </summary>
        public long DurataTicks
        {
            get => _durata.Ticks;
            set { _durata = new TimeSpan(value); }
        }

        [JsonIgnore]
        public TimeHistory Serie => _mainVM?.VistaAttiva?.FirstMisuraAssociata.MainTimeHistory;

        private List<NsSorgente> _sorgenti = new List<NsSorgente>();

        [JsonIgnore]
        public List<NsSorgente> Sorgenti
        {
            get => _sorgenti;
            set
            {
                _sorgenti = value;
                OnPropertyChanged(nameof(Sorgenti));
            }
        }

        [JsonIgnore]
        public NsSorgente SorgenteSelezionata
        {
            get => _sorgentiSelezionata;
            set
            {
                _sorgentiSelezionata = value;
                OnPropertyChanged(nameof(SorgenteSelezionata));
                // Called on every assignment, including a null one, so Intervalli always follows
                // the current selection.
                SetIntervalli();

                // With a null selection, the text ends with the header followed by a colon and
                // nothing after it.
                SorgenteSelezionataText = $"{Utility.LoadString("SorgenteColumnHeader")}: {_sorgentiSelezionata?.Name}";
            }
        }

        string _SorgenteSelezionataText = string.Empty;
        public string SorgenteSelezionataText { 
            get => _SorgenteSelezionataText;
            set
            {
                _SorgenteSelezionataText = value;
                OnPropertyChanged(nameof(SorgenteSelezionataText));
            }
        }


        public bool UseAllTimeStamps
        {
            get => _useAllTimeStamps;
            set
            {
                _useAllTimeStamps = value;
                OnPropertyChanged(nameof(UseAllTimeStamps));
            }
        }

        public bool Ricalcola
        {
            get => _ricalcola;
            set
            {
                _ricalcola = value;
                OnPropertyChanged(nameof(Ricalcola));
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Assigning before Save is required, because Save persists what MainSettings2 holds at
        /// that moment.
        /// </summary>
        internal void OnClose()
        {
            BaseLogged.log.Debug($"Begin");
            Configurator.Instance.MainSettings2.FormsConfig.ConfRicercaTonali = this;
            Configurator.Instance.Save();
            BaseLogged.log.Debug($"End");
        }
        #endregion

        #region Private Properties

        private RelayCommand _RestoreNormativaCommand;

        public RelayCommand RestoreNormativaCommand
        {
            get
            {
                if (_RestoreNormativaCommand == null)
                {
                    _RestoreNormativaCommand = new RelayCommand(RestoreNormativaCommand_Execute, RestoreNormativaCommand_CanExecute);
                }

                return _RestoreNormativaCommand;
            }
        }

        private void RestoreNormativaCommand_Execute(object obj)
        {
            // When AnalisiTonali is null, the converted value is 0, which keeps CanAccept false
            // while filters are shown.
            ValoreSpicco = Convert.ToInt32(Model.Analisi.AnalisiTonali?.ValoreSpiccoNormativa);
        }

        private bool RestoreNormativaCommand_CanExecute(object obj)
        {
            return true;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// With no source selected, one interval covering the whole measure is used, from the start of
        /// its first sample's period (samples are stamped at their end) to its last time stamp.
        /// </summary>
        private void SetIntervalli()
        {
            // Without an active view, Intervalli keeps its previous value, which is the empty list
            // on a new instance.
            if (_mainVM?.VistaAttiva != null)
            {
                // For example, with a one-second period and a first stamp at 10:00:01, the
                // whole-measure interval starts at 10:00:00.
                Intervalli = SorgenteSelezionata != null ?
                    SorgenteSelezionata.Intervalli.Select(i => i.Internal).ToList() :
                    new List<IntervalloDateTime>
                    {
                        new IntervalloDateTime() { Start = _mainVM.VistaAttiva.FirstMisuraAssociata.FirstTimeStamp.AddSeconds(-_mainVM.VistaAttiva.FirstMisuraAssociata.PeriodInSeconds), End = _mainVM.VistaAttiva.FirstMisuraAssociata.LastTimeStamp }
                    };
            }
        }

        /// <summary>
        /// Applies the saved settings first and then fills each value that is still unset with a
        /// fixed or normative default.
        /// </summary>
        private void SetDefault()
        {
            if (Configurator.Instance?.MainSettings2?.FormsConfig?.ConfRicercaTonali != null)
            {
                SorgenteSelezionata = Configurator.Instance.MainSettings2.FormsConfig.ConfRicercaTonali.SorgenteSelezionata;
                if (_mainVM?.VistaAttiva?.FirstMisuraAssociata.Metadata is OctaveMeasureDoc omd)
                {
                    // A measure whose metadata names a source overrides the saved choice. If no
                    // source has that id, the selection becomes null and is caught by the fallback
                    // below.
                    SorgenteSelezionata = Sorgenti.FirstOrDefault(s => s.Id == omd.SorgenteId);
                }
                Durata = Configurator.Instance.MainSettings2.FormsConfig.ConfRicercaTonali.Durata;
                Name = Configurator.Instance.MainSettings2.FormsConfig.ConfRicercaTonali.Name ?? string.Empty;
                UseAllTimeStamps = Configurator.Instance.MainSettings2.FormsConfig.ConfRicercaTonali.UseAllTimeStamps;
                ValoreSpicco = Configurator.Instance.MainSettings2.FormsConfig.ConfRicercaTonali.ValoreSpicco;
            }

            if (SorgenteSelezionata == null)
            {
                // Requires Sorgenti to contain at least one entry.
                SorgenteSelezionata = Sorgenti[0];
            }
            if (Durata == TimeSpan.Zero)
            {
                // A zero duration, either unsaved or saved as zero, becomes 60 seconds.
                Durata = TimeSpan.FromSeconds(60);
            }
            if (ValoreSpicco == 0)
            {
                // The sources are tried in order: the project's reference standard, then the
                // analysis value, then 5. A saved ValoreSpicco of 0 is treated as unset.
                ValoreSpicco = Convert.ToInt32(MainVM?.CurrentProject?.Config?.NormativaDiRiferimento?.TonaleSpicco ??
                                               Model.Analisi.AnalisiTonali?.ValoreSpiccoNormativa ?? 5);
            }
        }
        #endregion
    }
}
