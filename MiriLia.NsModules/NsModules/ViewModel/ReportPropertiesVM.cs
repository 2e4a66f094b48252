/*
 * Holds the editable report settings: the constructor copies a ReportConfig into bindable
 * properties, and GetConfig builds a fresh ReportConfig back from them. The measuring system is
 * kept in the config only by name; the constructor resolves that name against the systems listed
 * by Configurator, defaulting to the first one. Selecting a system hands it to the base class
 * through SetStrumentazione. Every setter raises a property-change notification so bound views
 * refresh. Three commands let the user pick the two template files through the report tab and
 * reset the measurement date to the project's first measurement.
 */
using MiriLia.NsModules.Legacy;
using MiriLia.NsModules.Configurazione;
using MiriLia.NsUtility.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// Extends StrumentazioneVM, whose SetStrumentazione is called each time the selected measuring
    /// system changes.
    /// </summary>
    public class ReportPropertiesVM : StrumentazioneVM
    {
        private bool _useStandardTemplate;
        private string _cliente = string.Empty;
        private string _indirizzoCliente = string.Empty;
        private string _sperimentatore = string.Empty;
        private string _responsabile = string.Empty;
        private string _indirizzoResponsabile = string.Empty;
        private string _contattiResponsabile = string.Empty;
        private string _certificatoResponsabile = string.Empty;
        private string _defaultTemplate = string.Empty;
        private string _defaultTemplateStd = string.Empty;

        public ReportPropertiesVM(MainWindowViewModel mainVM, MiriLia.NsModules.Db.ReportConfig config) : base(mainVM)
        {
            // The choice list is replaced only when Configurator has at least one system;
            // otherwise the empty list from the field initializer stays.
            if (Configurator.Instance.SistemiDiMisura?.Count > 0)
            {
                SistemiDiMisurazione = Configurator.Instance.SistemiDiMisura;
            }

            // A config with no system named falls back to the first configured system's name,
            // which is written back into the passed config object. Example: config name empty,
            // systems [A, B], so the name becomes A.
            if (String.IsNullOrEmpty(config.SistemaDiMisura))
            {
                if (Configurator.Instance.SistemiDiMisura?.Count > 0)
                {
                    config.SistemaDiMisura = Configurator.Instance.SistemiDiMisura[0].Name;
                }
            }

            if (!String.IsNullOrEmpty(config.SistemaDiMisura))
            {
                if (Configurator.Instance.SistemiDiMisura?.Count > 0)
                {
                    // The match ignores case, so a stored "a" selects system "A". With no match
                    // the selection becomes null, and Correzione and LivelloApplicato then fall
                    // back to their defaults. Assigning through the property rather than the field
                    // runs SetStrumentazione.
                    this.SistemaDiMisura = Configurator.Instance.SistemiDiMisura.FirstOrDefault(sm => { return String.Equals(sm.Name, config.SistemaDiMisura, StringComparison.InvariantCultureIgnoreCase); });
                }
            }

            if (config != null)
            {
                Note = config.Note;
                Cliente = config.Cliente;
                IndirizzoCliente = config.IndirizzoCliente;
                Località = config.Località;
                Responsabile = config.Responsabile;
                IndirizzoResponsabile = config.IndirizzoResponsabile;
                ContattiResponsabile = config.ContattiResponsabile;
                CertificatoResponsabile = config.CertificatoResponsabile;
                Sperimentatore = config.Sperimentatore;
                Temperatura = config.TemperaturaAmbiente;
                Pressione = config.PressioneAtmosferica;
                Umidità = config.UmiditàRelativa;
                DefaultTemplate = config.DefaultTemplate;
                DefaultTemplateStd = config.DefaultTemplateStd;
                UseStandardTemplate = config.UseStandardTemplate;
                // The sensitivity adjustment block is optional; when it is absent both focusing
                // values keep their default of zero.
                if (config.RegolazioneSensibilitàAcustica != null)
                {
                    MessaInPuntoPrima = config.RegolazioneSensibilitàAcustica.MessaInPuntoPrima;
                    _messaInPuntoDopo = config.RegolazioneSensibilitàAcustica.MessaInPuntoDopo;
                }
                // DateTime.MinValue marks an unset date; in that case the date comes from the
                // current project's first measurement instead of the saved value.
                MeasurementsDate = config.MeasurementsDate == DateTime.MinValue ? MainVM.CurrentProject.GetDateOfFirstMeasurment() : config.MeasurementsDate;
            }
        }

        /// <summary>
        /// Gates acceptance on a client name: a null or empty Cliente makes it false.
        /// </summary>
        public bool CanAccept
        {
            get
            {
                return !String.IsNullOrEmpty(Cliente);
            }
        }

        public string Cliente
        {
            get { return _cliente; }
            set
            {
                _cliente = value;
                OnPropertyChanged("Cliente");
                // CanAccept is computed from Cliente, so its change must be announced here or
                // bound controls would keep their old enabled state.
                OnPropertyChanged("CanAccept");
            }
        }
        public string IndirizzoCliente
        {
            get { return _indirizzoCliente; }
            set
            {
                _indirizzoCliente = value;
                OnPropertyChanged("IndirizzoCliente");
            }
        }

        public string Sperimentatore
        {
            get { return _sperimentatore; }
            set
            {
                _sperimentatore = value;
                OnPropertyChanged("Sperimentatore");
            }
        }

        public string Responsabile
        {
            get { return _responsabile; }
            set
            {
                _responsabile = value;
                OnPropertyChanged("Responsabile");
            }
        }

        public string IndirizzoResponsabile
        {
            get { return _indirizzoResponsabile; }
            set
            {
                _indirizzoResponsabile = value;
                OnPropertyChanged("IndirizzoResponsabile");
            }
        }

        public string ContattiResponsabile
        {
            get { return _contattiResponsabile; }
            set
            {
                _contattiResponsabile = value;
                OnPropertyChanged("ContattiResponsabile");
            }
        }

        public string CertificatoResponsabile
        {
            get { return _certificatoResponsabile; }
            set
            {
                _certificatoResponsabile = value;
                OnPropertyChanged("CertificatoResponsabile");
            }
        }

        public string DefaultTemplate
        {
            get { return _defaultTemplate; }
            set
            {
                _defaultTemplate = value;
                OnPropertyChanged("DefaultTemplate");
            }
        }

        public string DefaultTemplateStd
        {
            get { return _defaultTemplateStd; }
            set
            {
                _defaultTemplateStd = value;
                OnPropertyChanged("DefaultTemplateStd");
            }
        }

        public bool UseStandardTemplate
        {
            get { return _useStandardTemplate; }
            set
            {
                _useStandardTemplate = value;
                OnPropertyChanged("UseStandardTemplate");
            }
        }

        /// <summary>
        /// Starts as an empty list so bindings have a non-null source when Configurator lists no
        /// systems.
        /// </summary>
        private List<SistemiDiMisura> _sistemiDiMisurazione = new List<SistemiDiMisura>();
        public List<SistemiDiMisura> SistemiDiMisurazione
        {
            get { return _sistemiDiMisurazione; }
            set { _sistemiDiMisurazione = value; OnPropertyChanged("SistemiDiMisurazione"); }
        }

        private SistemiDiMisura _sistemaDiMisura;
        public SistemiDiMisura SistemaDiMisura
        {
            get { return _sistemaDiMisura; }
            set
            {
                _sistemaDiMisura = value;
                OnPropertyChanged("SistemaDiMisura");
                // Runs after the notification, passing the new selection, which may be null, to
                // the base class.
                SetStrumentazione(this.SistemaDiMisura);
            }
        }

        /// <summary>
        /// This value and the two initial values below are overwritten by the constructor whenever
        /// a config is supplied.
        /// </summary>
        private double _temperatura = 20.0;
        public double Temperatura
        {
            get { return _temperatura; }
            set { _temperatura = value; OnPropertyChanged("Temperatura"); }
        }

        private double _pressione = 10000;
        public double Pressione
        {
            get { return _pressione; }
            set { _pressione = value; OnPropertyChanged("Pressione"); }
        }

        private double _umidità = 50.0;
        public double Umidità
        {
            get { return _umidità; }
            set { _umidità = value; OnPropertyChanged("Umidità"); }
        }

        /// <summary>
        /// Read-only and read from the selected system on each access; 0 when no system is
        /// selected. It is never loaded from a config, only written out by GetConfig.
        /// </summary>
        public double Correzione
        {
            get { return SistemaDiMisura?.LivelloCorrezione ?? 0; }
        }
        /// <summary>
        /// Same pattern as Correzione, falling back to 94 when no system is selected.
        /// </summary>
        public double LivelloApplicato
        {
            get { return SistemaDiMisura?.LivelloCalibrazione ?? 94; }
        }

        /// <summary>
        /// Loaded from the config's sensitivity adjustment block and written into a new block by
        /// GetConfig, together with MessaInPuntoDopo.
        /// </summary>
        private double _messaInPuntoPrima;
        public double MessaInPuntoPrima
        {
            get { return _messaInPuntoPrima; }
            set { _messaInPuntoPrima = value; OnPropertyChanged("MessaInPuntoPrima"); }
        }

        private double _messaInPuntoDopo;
        public double MessaInPuntoDopo
        {
            get { return _messaInPuntoDopo; }
            set { _messaInPuntoDopo = value; OnPropertyChanged("MessaInPuntoDopo"); }
        }

        private string _Località = string.Empty;
        public string Località
        {
            get { return _Località; }
            set
            {
                _Località = value;
                OnPropertyChanged("Località");
            }
        }

        /// <summary>
        /// The initial value stands only until the constructor sets it from the config or from the
        /// project's first measurement.
        /// </summary>
        private DateTime _measurementsDate = DateTime.Now;
        public DateTime MeasurementsDate
        {
            get { return _measurementsDate; }
            set
            {
                _measurementsDate = value;
                OnPropertyChanged("MeasurementsDate");
            }

        }

        private string _note = string.Empty;
        public string Note
        {
            get { return _note; }
            set
            {
                _note = value;
                OnPropertyChanged("Note");
            }
        }

        /// <summary>
        /// Builds a new ReportConfig from the current property values instead of updating the one
        /// passed to the constructor. The system is saved as its name, or null when none is
        /// selected, and the constructor later resolves that name back. Correzione and
        /// LivelloApplicato in the nested adjustment object come from the selected system, not from
        /// loaded config values.
        /// </summary>
        public MiriLia.NsModules.Db.ReportConfig GetConfig()
        {
            return new Db.ReportConfig()
            {
                Cliente = Cliente,
                IndirizzoCliente = IndirizzoCliente,
                DefaultTemplate = DefaultTemplate,
                DefaultTemplateStd = DefaultTemplateStd,
                UseStandardTemplate = UseStandardTemplate,
                Responsabile = Responsabile,
                IndirizzoResponsabile = IndirizzoResponsabile,
                ContattiResponsabile = ContattiResponsabile,
                CertificatoResponsabile = CertificatoResponsabile,
                Sperimentatore = Sperimentatore,
                SistemaDiMisura = SistemaDiMisura?.Name,
                TemperaturaAmbiente = Temperatura,
                PressioneAtmosferica = Pressione,
                UmiditàRelativa = Umidità,
                RegolazioneSensibilitàAcustica = new RegolazioneSensibilitàAcustica()
                {
                    Correzione = Correzione,
                    LivelloApplicato = LivelloApplicato,
                    MessaInPuntoDopo = MessaInPuntoDopo,
                    MessaInPuntoPrima = MessaInPuntoPrima
                },
                Località = this.Località,
                MeasurementsDate = MeasurementsDate,
                Note = this.Note
            };
        }

        /// <summary>
        /// Created lazily on first access and then reused, so every binding gets the same command
        /// instance.
        /// </summary>
        RelayCommand _BrowseTemplateCommand;
        public RelayCommand BrowseTemplateCommand
        {
            get
            {
                if (_BrowseTemplateCommand == null) _BrowseTemplateCommand = new RelayCommand(param => this.BrowseTemplateCommand_Execute(param), param => this.BrowseTemplateCommand_CanExecute(param));
                return _BrowseTemplateCommand;
            }
        }

        /// <summary>
        /// Expects the command parameter to be a path string; any other parameter, or null, makes
        /// the command do nothing.
        /// </summary>
        private void BrowseTemplateCommand_Execute(object obj)
        {
            string path = obj as string;
            if(path!=null)
            {
                // The given path is turned into the starting location for the file picker, keyed
                // by the ReportTemplate file type.
                path = Configurator.GetInitalPath(path, SaveFileNameType.ReportTemplate);

                var filename = this.MainVM.TabReport.SelectWordTemplateInvoke(path);
                // A null or empty result means no file was chosen, and DefaultTemplate stays
                // unchanged. A chosen file is also recorded as the last used file for this
                // template type.
                if (!String.IsNullOrEmpty(filename))
                {
                    Configurator.Instance.AddLastUsedFile(SaveFileNameType.ReportTemplate, filename);
                    this.DefaultTemplate = filename;
                }
            }
        }
        /// <summary>
        /// Always enabled.
        /// </summary>
        private bool BrowseTemplateCommand_CanExecute(object obj)
        {
            return true;
        }


        RelayCommand _browseTemplateStdCommand;
        public RelayCommand BrowseTemplateStdCommand
        {
            get
            {
                if (_browseTemplateStdCommand == null) _browseTemplateStdCommand = new RelayCommand(param => this.BrowseTemplateStdCommand_Execute(param), param => this.BrowseTemplateStdCommand_CanExecute(param));
                return _browseTemplateStdCommand;
            }
        }

        /// <summary>
        /// Mirrors BrowseTemplateCommand_Execute but uses the ReportTemplateStd type, the
        /// standard-template picker and DefaultTemplateStd.
        /// </summary>
        private void BrowseTemplateStdCommand_Execute(object obj)
        {
            string path = obj as string;
            if (path != null)
            {
                path = Configurator.GetInitalPath(path, SaveFileNameType.ReportTemplateStd);

                var filename = this.MainVM.TabReport.SelectStdTemplateInvoke(path);
                if (!String.IsNullOrEmpty(filename))
                {
                    Configurator.Instance.AddLastUsedFile(SaveFileNameType.ReportTemplateStd, filename);
                    this.DefaultTemplateStd = filename;
                }
            }
        }
        private bool BrowseTemplateStdCommand_CanExecute(object obj)
        {
            return true;
        }


        /// <summary>
        /// Lazily created and cached like the browse commands.
        /// </summary>
        RelayCommand _restoreMeasurementCommand;
        public RelayCommand RestoreMeasurementCommand
        {
            get
            {
                if (_restoreMeasurementCommand == null) _restoreMeasurementCommand = new RelayCommand(param => this.RestoreMeasurementCommand_Execute(param), param => this.RestoreMeasurementCommand_CanExecute(param));
                return _restoreMeasurementCommand;
            }
        }

        /// <summary>
        /// Resets MeasurementsDate to the current project's first measurement date, the same
        /// fallback the constructor uses for an unset date. Without a main view model or a project
        /// it does nothing.
        /// </summary>
        private void RestoreMeasurementCommand_Execute(object obj)
        {
            if(this.MainVM?.CurrentProject!=null)
            {
                this.MeasurementsDate = this.MainVM.CurrentProject.GetDateOfFirstMeasurment();
            }
          
        }

        /// <summary>
        /// Always enabled, even with no project loaded; the execute method handles that case.
        /// </summary>
        private bool RestoreMeasurementCommand_CanExecute(object obj)
        {
            return true;
        }
    }
}
