/*
 * Drives the analysis of one building equipment item across three internal tabs: levels,
 * reverberation and indexes. The constructor builds the levels and reverberation sub-models and
 * derives the frequency range from the building's standard. It then lists the measurement
 * documents, selects the first, builds the index sub-model and loads the integration, correction
 * and background choices. Selecting a measurement, or returning to the levels tab, runs
 * ManageMisuraSelected, which resets the levels table, restores or creates the vertical cursor for
 * that document and starts loading spectra and time histories asynchronously. Cursor sets are kept
 * per document and per tab in two dictionaries, so coming back to either restores them.
 */
namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    using Db;
    using Model;
    using MiriLia.NsModules.Model;
    using NsEnvironment;
    using ResourceDictionaries;
    using Telerik.Windows.Data;
    using NsIsolation.ViewModel.EquipmentLevels;
    using NsIsolation.ViewModel.Reverberation;
    using NsIsolation.ViewModel.EquipmentIndexes;
    using NsIsolation.ViewModel.Levels;
    using MiriLia.NsModules.NsIsolation.ViewModel.Commands;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Collections.ObjectModel;
    using System.Windows;
    using MiriLia.NsUtility;
    using AxisSettings = MiriLia.NsModules.Model.AxisSettings;

    public class AnalisiEquipmentVM: MainVMPartBase, IAnalisiAttiva
    {
        /// <summary>
        /// Cursor snapshots keyed by document Id, added the first time OpenMisura opens a document
        /// and reused on later openings; this class never removes entries.
        /// </summary>
        private Dictionary<string, IEnumerable<NsCursor>> _cursorForMeasurement = new Dictionary<string, IEnumerable<NsCursor>>();
        /// <summary>
        /// Cursor collections keyed by the tab they belonged to, written by SwitchContextInternal
        /// whenever the tab changes.
        /// </summary>
        private Dictionary<LevelsInternalTab, IEnumerable<NsCursor>> _cursorForTab = new Dictionary<LevelsInternalTab, IEnumerable<NsCursor>>();

        private string _helpDetail = string.Empty;
        public string HelpDetail
        {
            get
            {
                return this._helpDetail;
            }
            set
            {
                this._helpDetail = value;
                OnPropertyChanged(nameof(HelpDetail));
            }
        }

        public string Id { get; set; } = string.Empty;
        public string BuildingElementId => this.Equipment.Id;
        public BuildingEquipment Equipment { get; set; } = new BuildingEquipment();

        /// <summary>
        /// Fondo per attributoFondo
        /// </summary>
        public MiriLia.NsUtility.TimeHistory Fondo { get; set; }


        private LevelsInternalTab _internalTab;
        public LevelsInternalTab InternalTab
        {
            get => _internalTab;
            set
            {
                // Runs before _internalTab is overwritten so the cursors of the tab being left are
                // saved under the old value.
                SwitchContextInternal(_internalTab, value);
                _internalTab = value;
                OnPropertyChanged(nameof(this.InternalTab));
                OnPropertyChanged(nameof(this.IsLevelsTab));
                OnPropertyChanged(nameof(this.IsReverberationTab));

                // DisplayTimeHistory is cleared before ManageMisuraSelected because ShowParameters
                // waits until it becomes non-null again, so the new data is loaded only after the
                // fresh time history is displayed.
                if (_internalTab == LevelsInternalTab.Levels)
                {
                    this.Levels.TimeHistory.DisplayTimeHistory = null;  //Devo resettare l'ultima misurazione monitor utilizzata
                    this.Levels.Spectral.Timestamp = DateTime.MinValue; //Devo tvoglier eventuali info di procedenti misurazioni
                    ManageMisuraSelected();
                }

                if (this._internalTab == LevelsInternalTab.Indexes)
                {
                    Index.InitIndexes();
                }
            }
        }

        /// <summary>
        /// Removing any existing entry first is required because Dictionary.Add throws on a
        /// duplicate key. The new tab gets its saved collection back, or an empty one when nothing
        /// was saved or the saved value is not an ObservableCollection.
        /// </summary>
        private void SwitchContextInternal(LevelsInternalTab oldTab, LevelsInternalTab newTab)
        {
            if (_cursorForTab.ContainsKey(oldTab))
            {
                _cursorForTab.Remove(oldTab);
            }
            _cursorForTab.Add(oldTab, MainVM.TabCursori.Cursori);

            if (_cursorForTab.ContainsKey(newTab))
            {
                MainVM.TabCursori.Cursori = _cursorForTab[newTab] as ObservableCollection<NsCursor> ?? new ObservableCollection<NsCursor>();
            }
            else
            {
                MainVM.TabCursori.Cursori = new ObservableCollection<NsCursor>();
            }
            if (MainVM.CurrentProject?.Building != null)
            {
                // Contains is case-sensitive, so only a standard name containing "16032" selects
                // the ISO 16032 help text; any other name, for example one containing "10052",
                // selects the ISO 10052 text.
                string indexLabel = MainVM.CurrentProject.Building.NormativaEquipmentName.Contains("16032")
                                                    ? "Category_Indici_secondo_Iso_16032"
                                                    : "Category_Indici_secondo_Iso_10052";

                switch (newTab)
                {
                    case LevelsInternalTab.Levels:
                        HelpDetail = Utility.LoadString("Category_Visualizzazione_Livelli_Impianti"); 
                        break;
                    case LevelsInternalTab.Reverberation:
                        HelpDetail = Utility.LoadString("Category_Visualizzazione_Riverberi_Impianti"); 
                        break;
                    case LevelsInternalTab.Indexes:
                        HelpDetail = Utility.LoadString(indexLabel);
                        break;
                    default:
                        HelpDetail = string.Empty;
                        break;
                }

            }
        }

        public bool IsLevelsTab => this.InternalTab == LevelsInternalTab.Levels;
        public bool IsReverberationTab => this.InternalTab == LevelsInternalTab.Reverberation;

        public EquipmentLevelsAnalisiVM Levels { get; set; }
        public ReverbAnalisiVM Reverberation { get; set; }
        public EquipmentIndexAnalisiVM Index { get; set; }

        private RadObservableCollection<Document> _misureDisponibili;
        public RadObservableCollection<Document> MisureDisponibili
        {
            get => this._misureDisponibili;
            set
            {
                this._misureDisponibili = value;
                OnPropertyChanged(nameof(this.MisureDisponibili));
            }
        }

        private Document? _misuraSelected;
        public Document? MisuraSelected
        {
            get => this._misuraSelected;
            // Only a different value triggers the reload, so assigning the already selected
            // document does not reopen the measurement.
            set
            {
                if (value != this._misuraSelected)
                {
                    this._misuraSelected = value;
                    OnPropertyChanged(nameof(this.MisuraSelected));
                    ManageMisuraSelected();
                }
            }
        }

        public SourcePosition? PosizioneFittizia { get; set; }

        /// <summary>
        /// Alias of PosizioneFittizia: both read and write the same stored position.
        /// </summary>
        public SourcePosition? PosizioneSorgente
        {
            get => this.PosizioneFittizia;
            set
            {
                this.PosizioneFittizia = value;
            }
        }


        private RadObservableCollection<Integrazioni> _integrazioniDisponibili;
        public RadObservableCollection<Integrazioni> IntegrazioniDisponibili
        {
            get => this._integrazioniDisponibili;
            set
            {
                this._integrazioniDisponibili = value;
                OnPropertyChanged(nameof(this.IntegrazioniDisponibili));
            }
        }

        private Integrazioni _integrazione;
        public Integrazioni Integrazione
        {
            get => this._integrazione;
            // A null value only clears the selection and leaves Equipment.Indexes untouched. Index
            // is null-checked because the constructor selects a measurement, and so reaches
            // InitIntegrazioni, before Index is created.
            set
            {
                this._integrazione = value;
                OnPropertyChanged(nameof(this.Integrazione));
                if (value != null)
                {
                    // HeaderSpectre depends on Equipment.Indexes, so it is refreshed after the
                    // integration is written there.
                    this.Equipment.Indexes.Integration = value.Integrazione;
                    Index?.Table.InitTable(); // Serve per aggiornare la tabella
                    OnPropertyChanged(nameof(HeaderSpectre));
                }
            }
        }

        private RadObservableCollection<Correzioni> _correzioniDisponibili;
        public RadObservableCollection<Correzioni> CorrezioniDisponibili
        {
            get => this._correzioniDisponibili;
            set
            {
                this._correzioniDisponibili = value;
                OnPropertyChanged(nameof(this.CorrezioniDisponibili));
            }
        }

        private Correzioni _correzione;
        public Correzioni Correzione
        {
            get => this._correzione;
            // Mirrors Integrazione: the correction is written into the equipment indexes, the
            // index table is rebuilt and the header is refreshed; null leaves the indexes
            // unchanged.
            set
            {
                this._correzione = value;
                OnPropertyChanged(nameof(this.Correzione));
                if (value != null)
                {
                    this.Equipment.Indexes.Correction = value.Correzione;
                    Index?.Table.InitTable(); // Serve per aggiornare la tabella
                    OnPropertyChanged(nameof(HeaderSpectre));
                }
            }
        }

        private string _HeaderSpectre;
        public string HeaderSpectre
        {
            get
            {
                // Computed on every read from the equipment's spectrum label, e.g. a label "Leq"
                // gives "Leq [dB]".
                return this.Equipment.Indexes.SpectreLabel + " [dB]";
            }
        }

        public double FirstBand { get; set; }
        public double LastBand { get; set; }

        /// <summary>
        /// Order matters: Levels must exist before MisuraSelected is set because
        /// ManageMisuraSelected uses Levels.Table, and Equipment is assigned before
        /// GetActiveSelectedDocs reads its measures. PosizioneFittizia is created only after that
        /// first selection, so the first OpenMisura uses the "PF" fallback position id.
        /// </summary>
        public AnalisiEquipmentVM(IsolationMainVM mainVM, BuildingEquipment be, string id) : base(mainVM)
        {
            this.Id = id;
            this.Levels = new EquipmentLevelsAnalisiVM(mainVM, be, this);
            NormativaBuilding? normativaIso = Configurator.Instance.GetNormativaBuilding(mainVM.CurrentProject?.Building?.NormativaEquipmentName);
            // FirstBand takes the first low-frequency band when low frequencies are enabled,
            // otherwise the first medium band; it is 0 when no standard is found or the list is
            // empty. LastBand takes the last high band or last medium band, and double.MaxValue
            // when none exists, leaving the upper end unbounded.
            FirstBand = mainVM.CurrentProject?.Building?.EquipmentLowFrequency == true ? normativaIso?.LowFrequencies.FirstOrDefault() ?? 0 : normativaIso?.MediumFrequencies.FirstOrDefault() ?? 0;
            LastBand = mainVM.CurrentProject?.Building?.EquipmentHighFrequency == true ? normativaIso?.HighFrequencies.LastOrDefault() ?? double.MaxValue : normativaIso?.MediumFrequencies.LastOrDefault() ?? double.MaxValue;
            Reverberation = new ReverbAnalisiVM(mainVM, be, this);
            this.Equipment = be;
            this.MisureDisponibili = new RadObservableCollection<Document>(this.GetActiveSelectedDocs());
            this.MisuraSelected = this.MisureDisponibili.FirstOrDefault();
            this.PosizioneFittizia = new SourcePosition(be);
            Index = new EquipmentIndexAnalisiVM(this, be);
            InitIntegrazioni();
            InitCorrezioni();
            LoadFondo();

            HelpDetail = Utility.LoadString("Category_Visualizzazione_Livelli_Impianti");// "Categoria: Visualizzazione dei livelli degli impianti";
        }

        /// <summary>
        /// Only the first background measure is loaded; with no background measures Fondo keeps its
        /// current value.
        /// </summary>
        public void LoadFondo()
        {
            List<MeasureDoc> l = Equipment.Misure[(int)MisuraTipoEnum.Fondo].Misure;
            if (l.Count > 0)
            {
                Fondo = TimeSerie.GetTimeHistoryByDocId4(l[0].Id, string.Empty, l[0].period, true);
            }
        }
        /// <summary>
        /// OpenMisura runs before the table selects the measurement, and integrations are refreshed
        /// only when a measurement is selected, so a null selection keeps the previous integration
        /// list.
        /// </summary>
        public void ManageMisuraSelected()
        {
            OpenMisura();
            this.Levels.Table.SelectMisura(this.MisuraSelected);
            if (this.MisuraSelected != null)
            {
                InitIntegrazioni();
            }
        }

        /// <summary>
        /// The band is taken from the reverberation table by its selected index; without a table
        /// the decay is not applied.
        /// </summary>
        public void SetDecadimento(Decadimento dec)
        {
            if (this.Reverberation.TableEquipment != null)
            {
                var table = this.Reverberation.TableEquipment;
                double band = table.Bands[table.BandSelected];
                this.PosizioneFittizia?.SetDecadimento(table.Dinamica, (int)table.DetailSelectedIndex, table.ShowImpulse, band, dec);
            }
        }

        public IEnumerable<BandWithName> GetBandsReverberation()
        {
            // With no reverberation table, or an empty band array, the lifted comparison is false
            // and the third-octave bands are offered instead.
            return (this.Reverberation?.TableEquipment?.Bands.Length > 0 ? this.Reverberation.TableEquipment.Bands : OctaveMeasureDoc.GetThirdBands()).Select(b => new BandWithName(b));
        }

        internal void Close()
        {
            this.CloseAction?.Invoke(this);
        }

        private RelayCommand _axisScaleSettingsCommand;
        public RelayCommand AxisScaleSettingsCommand
        {
            get
            {

                if (this._axisScaleSettingsCommand == null)
                {
                    // Created on first access and cached, so bindings always receive the same
                    // command instance.
                    this._axisScaleSettingsCommand = new RelayCommand(
                        (e) => this.AxisScaleSettingsCommand_Execute(e),
                        (e) => this.AxisScaleSettingsCommand_CanExecute(e)
                        );
                }
                return this._axisScaleSettingsCommand;
            }
        }
        private void AxisScaleSettingsCommand_Execute(object? obj)
        {
            // Passes the project's axis settings to the delegate supplied by the view; nothing
            // runs when no project configuration is loaded or the delegate is unset.
            if (MainVM?.CurrentProject?.Config != null)
            {
                AxisSettings? settings = this.AxisSettingsAction?.Invoke(MainVM.CurrentProject.Config.AxisSettings);
            }
        }
        private bool AxisScaleSettingsCommand_CanExecute(object? obj)
        {
            return true;
        }
        /// <summary>
        /// Recomputes the indexes first so the report receives the updated values.
        /// </summary>
        public void UpdateIndex()
        {
            this.Index.InitIndexes();
            this.MainVM.ProjectVM.Report.UpdateIndex(this.Equipment);
        }
        /// <summary>
        /// The project document is found by matching the selected document's name, and only octave
        /// measures feed the integration list. When none exists, Integrazione becomes null and the
        /// equipment indexes keep their previous integration.
        /// </summary>
        private void InitIntegrazioni()
        {
            if (this.MisuraSelected != null && MainVM.CurrentProject != null)
            {
                NsDocument? document = MainVM.CurrentProject.NsDocs.FirstOrDefault(d => d.Name == this.MisuraSelected.Name);
                if (document != null)
                {
                    var measures = document.Misure.Where(m => m.Metadata is OctaveMeasureDoc);
                    this.IntegrazioniDisponibili = new RadObservableCollection<Integrazioni>(NsDocument.GetIntegrazioniDisponibili(measures));
                    this.Integrazione = this.IntegrazioniDisponibili.FirstOrDefault();
                }
            }
        }
        private void InitCorrezioni()
        {
            // GetCorrezioniDisponibili must return at least one item, because First throws on an
            // empty sequence; the first correction becomes the default.
            RadObservableCollection<Correzioni> c = new RadObservableCollection<Correzioni>();
            foreach (Correzioni clist1 in NsDocument.GetCorrezioniDisponibili())
            {
                c.Add(clist1);
            }
            this.CorrezioniDisponibili = c;
            this.Correzione = this.CorrezioniDisponibili.First();
        }

        public List<Document> GetActiveSelectedDocs()
        {
            // Takes the documents of the normal measures, keeps one per name (the first met) and
            // sorts by name, e.g. documents B, A, B give the list A, B.
            return Equipment.Misure[(int)MisuraTipoEnum.Normale].Misure.Where(m => m.Document is not null)
                                                       .Select(m => m.Document)
                                                       .DistinctBy(d => d?.Name)
                                                       .OrderBy(d => d?.Name)
                                                       .ToList();
        }
        private void OpenMisura()
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                // Nothing is reset when there is no selection or no project.
                if (this.MisuraSelected != null && MainVM.CurrentProject != null)
                {
                    //Table       
                    this.Levels.Table.InitTable();

                    // A selected name with no matching project document stops here, after the
                    // levels table has already been reset.
                    NsDocument? doc = MainVM.CurrentProject.NsDocs.FirstOrDefault(d => d.Name == this.MisuraSelected.Name);
                    if (doc == null) return;

                    IsolationCursoriTabVM? tab = MainVM.TabCursori as IsolationCursoriTabVM;
                    if (tab != null)
                    {
                        Levels.TimeHistory.Clear();
                        // Cursor context is keyed by equipment Id and position Id, with "PF" used
                        // when no position exists yet.
                        var position = this.PosizioneFittizia?.Id ?? "PF";
                        tab.SwitchContext(this.Equipment.Id, position, LevelsInternalTab.Levels);

                        if (_cursorForMeasurement.ContainsKey(doc.Id))
                        {
                            // A fresh list built from the snapshot is assigned, so edits on screen
                            // do not change the stored snapshot.
                            tab.Cursori = new(_cursorForMeasurement[doc.Id].ToList());
                        }
                        else
                        {
                            // When TimestampMax is unset the cursor goes to the middle of the
                            // interval, e.g. a 20-minute interval starting 10:00 puts it at 10:10;
                            // with no interval the timestamp is null.
                            DateTime? specTimestamp = doc.TimestampMax == DateTime.MinValue
                                                        ? doc.Intervallo?.Start + (doc.Intervallo?.Durata / 2)
                                                        : doc.TimestampMax;

                            Cursor cursor = new Cursor(0, CursorType.Vertical, specTimestamp);
                            tab.AddCursor(cursor, LevelsPlotEnum.Equipment, new List<double>(), this.Equipment.Id, position);
                            // Stores a copy of the cursors after the new one is added, so
                            // reopening this document restores the same set.
                            _cursorForMeasurement.Add(doc.Id, MainVM.TabCursori.Cursori.ToList());
                        }

                        // The returned task is not awaited, so OpenMisura logs "End" before the
                        // data is loaded, and errors raised after the first await do not reach
                        // this catch.
                        ShowParameters(doc);
                    }
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            BaseLogged.log.Debug("End");
        }
        /// <summary>
        /// The wait cursor is switched on through the UI dispatcher, and the state WaitCursor
        /// returns (false when null) is restored in the finally block. Loading starts only once the
        /// time history has been displayed, polled every 100 ms with no time limit. The first
        /// vertical cursor then sets the spectral timestamp and the table values.
        /// </summary>
        private async Task ShowParameters(NsDocument doc)
        {
            bool wait = false;
            Application.Current.Dispatcher.Invoke(() =>
            {
                wait = this.MainVM.ComandiGrafici.WaitCursor(true) ?? false;
            }
            );

            try
            {
                while (Levels.TimeHistory.DisplayTimeHistory == null)
                {
                    await Task.Delay(100);
                }
                foreach (Misura misura in doc.Misure)
                {
                    // An octave measure whose spectrum the building does not accept falls to the
                    // next branch and is shown as a time history if it is fast, slow or Leq.
                    if (misura.Metadata is OctaveMeasureDoc oct && MainVM.CurrentProject?.Building?.IsCompatibleSpectreForEquipment(oct) == true)
                    {
                        Levels.Spectral.LoadMisura(misura);
                        Levels.Table.SetBands(misura.Metadata as OctaveMeasureDoc);
                    }
                    else if(misura.Metadata != null)
                    {
                        if (misura.Metadata.IsFast || misura.Metadata.IsSlow || misura.IsLeq())
                        {
                            Levels.TimeHistory.Show(misura);
                        }
                    }
                }

                // Without any vertical cursor the spectral timestamp and table values are left as
                // they were.
                if (MainVM.TabCursori.VerticalNsCursors.Count > 0)
                {
                    Levels.Spectral.Timestamp = MainVM.TabCursori.VerticalNsCursors[0].PositionXDT;
                    Levels.Table.SetValues(MainVM.TabCursori.VerticalNsCursors[0].PositionXDT, MisuraSelected);
                }

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MainVM.ComandiGrafici.WaitCursor(wait);
                }
                );
            }
        }

        /// <summary>
        /// Invoked by Close with this instance; Close does nothing when it is unset.
        /// </summary>
        public Action<AnalisiEquipmentVM> CloseAction { get; set; }

        /// <summary>
        /// Receives the current project axis settings and returns the edited ones.
        /// </summary>
        public Func<AxisSettings?, AxisSettings?> AxisSettingsAction { get; set; }
        public Action<AxisSettings?> AxisSettingsChanged { get; set; }
    }
}
