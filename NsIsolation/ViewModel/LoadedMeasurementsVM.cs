/*
 * Lets the user pick loaded acoustic measurements and assign them to the building element selected
 * in the project tree: a partition, a source position, or a measurement slot of a position. Every
 * measurement of the current project is wrapped in a view object; `FiltraMisure` narrows that list
 * by band type, averaging and compatibility with the selected element, and marks which rows are
 * selectable. Changing the selected element re-runs the filter, reloads that element's existing
 * measurements as the selection, and refreshes the summary text. Local-file import and server
 * download both add documents to the project, then reload and refilter the list on the UI thread.
 * `ApplyCommand` writes the selection back to the project.
 */
using MiriLia.NsModules.ResourceDictionaries;
using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.ResourceDictionaries.ViewModel;
using System.Text;
using System.Threading.Tasks;
using Telerik.Windows.Data;
using Newtonsoft.Json;
using MiriLia.NsModules.NsIsolation.Model;
using System.Collections.Concurrent;
using System.Windows;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.Configurazione;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using MiriLia.NsUtility;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using NsMisuraView = MiriLia.NsModules.NsIsolation.Model.NsMisuraView;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class LoadedMeasurementsVM : DownloadPageVM
	{
        /// <summary>
        /// Set by `SetPosition` from the selected element; an empty `SourcePosition` when the
        /// element is neither a position nor a measurement slot.
        /// </summary>
        private SourcePosition _selectedPosition;
        protected IBuildingElement _projectElementSelected;
        private RelayCommand _downloadMeasurementsCommand;
        private RelayCommand _importWithLocalParsingCommand;

        private RelayCommand _applyCommand;

        /// <summary>
        /// Every measurement of the current project as a view, rebuilt by
        /// `LoadFilteredSoundSession`; `FilteredSoundSessions` shows only the subset that
        /// `FiltraMisure` keeps.
        /// </summary>
        protected IEnumerable<NsMisuraViewWithType> _allMeasures = new List<NsMisuraViewWithType>();
        private QueryableCollectionView _filteredSoundSessions = new QueryableCollectionView(new List<NsMisuraView>());
        private RadObservableCollection<NsMisuraViewWithType> _selectedMeasurements = new RadObservableCollection<NsMisuraViewWithType>();
        protected string _assegnamentoSummary = string.Empty;

        /// <summary>
        /// Passed to each measurement view when it is built, so it must be set before
        /// `LoadFilteredSoundSession` runs to reach those views.
        /// </summary>
        public Action<string, bool> IsCheckedAction { get; set; } = (s, b) => { };

        private bool _showOnlyCompatibleMeasurements = true;
        /// <summary>
        /// No-op by default, so `InvokeSelectAction` can call it before any view is attached.
        /// </summary>
        private Action<IEnumerable<NsMisuraViewWithType>> _selectAction = m => { };

        /// <summary>
        /// The order matters: measurements are loaded first so the `ProjectElementSelected` setter
        /// can filter and preselect from `_allMeasures`. With a null element the setter sees no
        /// change and does nothing, so the filter is run explicitly.
        /// </summary>
        public LoadedMeasurementsVM(IsolationMainVM mainVM, IBuildingElement elementSelected)
        {
            _mainVM = mainVM;
            LoadFilteredSoundSession(mainVM);
            mainVM.ProjectVM.SelectionChanged += ProjectVM_SelectionChanged;
            ProjectElementSelected = elementSelected;

            if (elementSelected == null) FiltraMisure();

            SelectedMeasurements.CollectionChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(CanAccept));
                OnPropertyChanged(nameof(AssegnamentoSummary));
            };

            SetPosition();
            FromFile = Configurator.Instance.MainSettings2.EnableLocalParsing;
        }



        /// <summary>
        /// Detaches the selection handler from the main view model when this object is finalized.
        /// </summary>
        ~LoadedMeasurementsVM()
        {
            if (_mainVM is IsolationMainVM mainVM)
            {
                mainVM.ProjectVM.SelectionChanged -= ProjectVM_SelectionChanged;
            }
        }

        /// <summary>
        /// True only for the element kinds accepted by `UsefulProjectElement`; `ApplyCommand` uses
        /// the same test to decide whether it can run.
        /// </summary>
        public virtual bool CanAccept
        {
            get { return UsefulProjectElement(); }
        }

        public QueryableCollectionView FilteredSoundSessions
        {
            get { return _filteredSoundSessions; }
            set
            {
                _filteredSoundSessions = value;
                OnPropertyChanged(nameof(FilteredSoundSessions));
            }
        }



        public RadObservableCollection<NsMisuraViewWithType> SelectedMeasurements
        {
            get
            {
                return _selectedMeasurements;
            }
            set
            {
                _selectedMeasurements = value;
                OnPropertyChanged(nameof(SelectedMeasurements));
            }
        }

        /// <summary>
        /// Starts from a generic "not allowed, select a partition or position" message and replaces
        /// it only for a usable element. Partitions and source positions get one line per
        /// assignable measurement; a measurement slot uses the separate slot rules.
        /// </summary>
        public virtual string AssegnamentoSummary
        {
            get
            {
                string ret = Utility.LoadString(nameof(Resources.SetMisuraNotAllowedSummary)) + ": " + Utility.LoadString(nameof(Resources.SelectPartitionOrPosition));
                if (UsefulProjectElement())
                {
                    var value = ProjectElementSelected;

                    if (value is BuildingPartition)
                    {
                        ret = AssegnamentoPosition(value as BuildingPartition);
                    }

                    if (value is SourcePosition)
                    {
                        ret = AssegnamentoPosition(value as SourcePosition);
                    }
                    else if (value is MisurePosizione)
                    { // caso particolare di misura assegnata
                        var misuraPosizione = value as MisurePosizione;
                        ret = AssegnamentoMisuraPosizione(misuraPosizione);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// A selected measurement counts as matching when its document has the slot's measure type
        /// or when it is already assigned to the slot. Only matches whose document is present with
        /// a non-zero type produce a line. If any match exists but none qualifies, the result is an
        /// empty string rather than the not-allowed message.
        /// </summary>
        private string AssegnamentoMisuraPosizione(MisurePosizione mp)
        {
            var sb = new StringBuilder();
            var ms = SelectedMeasurements.Where(m => m.Misura.Document?.MeasureType == mp.MeasureType
                                                        ||
                                                    mp.Misure.Any(mm => m.Id == mm.Id)
                                                );
            // No match at all produces the not-allowed template filled with the slot's measure
            // type.
            if (ms.Count() > 0)
            {
                foreach (var m in ms)
                {
                    var misuraPosLbl = MisuraPosizioneLabel(mp);


                    var misuraLabel = m.Misura.Document?.Name + " - " + m.Display;
                    if (m.Misura.Document != null && m.Misura.Document.MeasureType != 0)
                    {
                        var template = Utility.LoadString("SetMisuraPosizioneSummary");
                        sb.AppendLine(string.Format(template, misuraLabel, m.Misura.Document.MeasureType, misuraPosLbl));
                    }

                }
            }
            else
            {
                var template = Utility.LoadString("MisuraPosizioneNotAllowedSummary");
                sb.Append(string.Format(template, mp.MeasureType));
            }


            return sb.ToString();
        }

        /// <summary>
        /// Builds one line per selected measurement that has a measure type. For a partition the
        /// measurement must name one of the partition's positions, and that name is inserted into
        /// the target path. Example: partition path "A\B", position "P1", type Emitter gives
        /// "A\B\P1\" followed by the emitter label. Measurements that fail the check are skipped.
        /// </summary>
        private string AssegnamentoPosition(IBuildingElement be)
        {
            var sb = new StringBuilder();
            foreach (var misura in SelectedMeasurements)
            {
                if (misura.MeasureType != 0)
                {
                    var extraPath = string.Empty;

                    if (be is BuildingPartition bp)
                    {
                        if (!string.IsNullOrEmpty(misura.SourcePosition) && bp.Posizioni.Any(p => p.Name == misura.SourcePosition))
                        {
                            extraPath = "\\" + misura.SourcePosition;
                        }
                        else
                        {
                            // The measurement does not belong to any position of this partition,
                            // so it gets no summary line.
                            continue;
                        }
                    }

                    var misuraPosLbl = be.GetPath() + extraPath + "\\" + MisuraPosizioneLabel(misura.MeasureType);

                    if (SelectedMeasurements.Where(m => m.MeasureType == misura.MeasureType).Count() > 0)
                    {
                        var misuraLabel = misura.Misura.Document?.Name + " - " + misura.Display;
                        var template = Utility.LoadString("SetMisuraPosizioneSummary");
                        sb.AppendLine(string.Format(template, misuraLabel, misura.MeasureType, misuraPosLbl));
                    }
                }

            }

            // Nothing assignable was found, so the bare not-allowed message is shown.
            if (sb.Length == 0)
                return Utility.LoadString(nameof(Resources.SetMisuraNotAllowedSummary));
            return sb.ToString();
        }

        public IBuildingElement ProjectElementSelected
        {
            get
            {
                return _projectElementSelected;
            }
            // Runs only on a real change. `FiltraMisure` must see the new element before
            // `SelectMisureByElement` replaces the selection with that element's stored
            // measurements. The summary is raised last because it depends on that selection.
            set
            {
                if (_projectElementSelected != value)
                {
                    _projectElementSelected = value;
                    OnPropertyChanged(nameof(ProjectElementSelected));
                    OnPropertyChanged(nameof(CanAccept));
                    OnPropertyChanged(nameof(Title));

                    FiltraMisure();
                    SetPosition();
                    SelectMisureByElement();
                    OnPropertyChanged(nameof(AssegnamentoSummary));
                }
            }
        }

        /// <summary>
        /// A measurement slot shows its path plus type label. Other elements show their path, and a
        /// null element formats as an empty argument.
        /// </summary>
        public string Title
        {
            get
            {
                var headerTemplate = Utility.LoadString(nameof(Resources.AssegnaMisureHeader));
                var misuraPosizione = _projectElementSelected as MisurePosizione;
                return string.Format(headerTemplate, misuraPosizione != null ? MisuraPosizioneLabel(misuraPosizione) : _projectElementSelected?.GetPath());
            }
        }

        public bool ShowOnlyCompatibleMeasurements
        {
            get
            {
                return _showOnlyCompatibleMeasurements;
            }
            // Refilters on every assignment, even when the value does not change.
            set
            {
                _showOnlyCompatibleMeasurements = value;
                OnPropertyChanged(nameof(ShowOnlyCompatibleMeasurements));
                FiltraMisure();
            }
        }


        /// <summary>
        /// Created lazily on first access and reused afterwards.
        /// </summary>
        public RelayCommand DownloadMeasurementsCommand
        {
            get
            {
                if (_downloadMeasurementsCommand == null)
                {
                    _downloadMeasurementsCommand = new RelayCommand(DownloadMeasurementsCommand_Execute, DownloadMeasurementsCommand_CanExecute);
                }

                return _downloadMeasurementsCommand;
            }
        }

        /// <summary>
        /// Delegates the whole download to `DownloadMeasurementsAction`, which the owner sets.
        /// Exceptions are logged, not rethrown.
        /// </summary>
        void DownloadMeasurementsCommand_Execute(object obj)
        {
            BaseLogged.log.Debug("Begin");

            try
            {
                if (_mainVM is IsolationMainVM mainVM)
                {
                    DownloadMeasurementsAction?.Invoke(mainVM);
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }

            BaseLogged.log.Debug("End");
        }

        bool DownloadMeasurementsCommand_CanExecute(object obj)
        {
            return true;
        }


        public RelayCommand ImportWithLocalParsingCommand
        {
            get
            {
                if (_importWithLocalParsingCommand == null)
                {
                    _importWithLocalParsingCommand = new RelayCommand(ImportWithLocalParsingCommand_Execute, ImportWithLocalParsingCommand_CanExecute);
                }

                return _importWithLocalParsingCommand;
            }
        }

        /// <summary>
        /// Holding Shift clears `keepFolder`, which is passed to the file picker. Without Shift,
        /// each chosen file is imported through its own `ImportFiles` call and its own completion
        /// task. With Shift, all files share one batch. The last-used file is recorded before the
        /// import starts.
        /// </summary>
        void ImportWithLocalParsingCommand_Execute(object obj)
        {
            try
            {
                var lastFile = Configurator.Instance.GetLastUsedFile(SaveFileNameType.Dl5);
                var keepFolder = !Telerik.Windows.Controls.KeyboardModifiers.IsShiftDown;
                var files = GetDl5OrDodlFile?.Invoke(lastFile?.FullPath ?? string.Empty, keepFolder);
                if (files?.Files?.Count > 0)
                {
                    if (MainVM is IsolationMainVM mainVM)
                    {
                        // The wait cursor is switched off by the background completion in
                        // `ImportFiles`, not here.
                        mainVM.ComandiGrafici.WaitCursor(true);

                        Configurator.Instance.AddLastUsedFile(SaveFileNameType.Dl5, files.LastFile);

                        var nsc = new NoiseStudioConnection(mainVM.License.LoggedUser);
                        if (keepFolder)
                        {
                            foreach (var file in files.Files)
                            {
                                ImportFiles([file], mainVM, nsc);
                            }
                        }
                        else
                        {
                            ImportFiles(files.Files, mainVM, nsc);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }

        }

        /// <summary>
        /// Each path is parsed on its own thread pool task. Each parsed document with a non-empty
        /// name is added to the project in a one-entry dictionary keyed by that name. A separate
        /// task waits up to 20000 ms for all of them. Only on success does it reload and refilter
        /// the list through the dispatcher. Temporary folders are deleted, processing measurements
        /// updated and the cursor restored whether the wait succeeds or times out.
        /// </summary>
        private void ImportFiles(IEnumerable<string> paths, IsolationMainVM mainVM, NoiseStudioConnection nsc)
        {

            var tasks = new List<Task>();
            foreach (var file in paths)
            {
                tasks.Add(Task.Run(() =>
                {
                    foreach (var dl5 in nsc.LocalParsing(file))
                    {
                        if (!string.IsNullOrEmpty(dl5?.name))
                        {
                            (mainVM.CurrentProject as IsolationProject)?.AddDocuments(new ConcurrentDictionary<string, Dl5>() { [dl5.name] = dl5 });
                        }
                    }
                }));
            }
            Task.Run(() =>
            {
                // `Task.WaitAll` returns false when the 20 second limit passes with tasks still
                // running; in that case the list is not reloaded.
                if (Task.WaitAll([.. tasks], 20000))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        LoadFilteredSoundSession(mainVM);
                        FiltraMisure();
                    }));

                }

                nsc.DeleteTemporaryFolders();
                if (mainVM.CurrentProject != null)
                    mainVM.ProcessingTab.SetMeasurements(mainVM.CurrentProject.NsDocs);

                MainVM?.ComandiGrafici.WaitCursor(false);
            });

        }

        bool ImportWithLocalParsingCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Needs at least one selected session and a non-empty session list; otherwise nothing
        /// happens. Sessions are downloaded one after another on a background task, collecting into
        /// `_nsc.Misurazioni`. The continuation adds those documents to the project and reloads the
        /// list on the UI thread. It has no options, so it runs even if the download task faulted.
        /// </summary>
        internal void UpdateMeasurements(RoomMeasurementsVM rm)
        {
            if (!(rm?.SelectedSessions?.Count() > 0)) { return; }
            if (!(rm?.SoundSessions?.Count > 0)) { return; }

            if (_mainVM is IsolationMainVM mainVM)
            {
                SoundSessions = rm.SoundSessions;
                _nsc = new NoiseStudioConnection(mainVM.License.LoggedUser);
                // Routes progress callbacks from the connection to `MeasureDownloaded` on this
                // object.
                _nsc.MeasureDownloaded = MeasureDownloaded;

                Workspaces = rm.Workspaces;

                BusyMessage = string.Format(Utility.LoadString(nameof(Resources.DownloadMeasureBusyMessage)), "");
                IsBusy = true;
                Task tsk = Task.Run(() =>
                {
                    foreach (var session in rm.SelectedSessions)
                    {
                        DownloadSelctedMisuresInternal(session);
                    }
                }).ContinueWith(task =>
                {
                    IsBusy = false;
                    (mainVM.CurrentProject as IsolationProject)?.AddDocuments(_nsc.Misurazioni);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        LoadFilteredSoundSession(mainVM);
                        FiltraMisure();
                        if (mainVM.CurrentProject != null)
                            mainVM.ProcessingTab.SetMeasurements(mainVM.CurrentProject.NsDocs);
                    }));
                })
                 ;

            }
        }

        public RelayCommand ApplyCommand
        {
            get
            {
                if (_applyCommand == null)
                {
                    _applyCommand = new RelayCommand(ApplyCommand_Execute, ApplyCommand_CanExecute);
                }

                return _applyCommand;
            }
        }

        /// <summary>
        /// Works only for an `IsolationProject` with a usable element. It stores the measurements
        /// chosen by `GetNewMeasurements`, reopens the element's partition and position, then lets
        /// derived classes record the applied state through `SetOldSelected`.
        /// </summary>
        void ApplyCommand_Execute(object obj)
        {
            BaseLogged.log.Debug("Begin");

            try
            {
                if (_mainVM is IsolationMainVM mainVM)
                {
                    if (mainVM.CurrentProject is IsolationProject project && UsefulProjectElement())
                    {
                        IEnumerable<NsMisuraViewWithType> newMisure = GetNewMeasurements();

                        project.SetMeasurements(newMisure, ProjectElementSelected);
                        mainVM.ApriPartizione(ProjectElementSelected?.GetPartition(), ProjectElementSelected?.GetPosition());

                        SetOldSelected();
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
        /// Hook for derived classes; empty here.
        /// </summary>
        protected virtual void SetOldSelected()
        {
        }

        /// <summary>
        /// Hook for derived classes to change what gets applied; here it is the current selection
        /// as is.
        /// </summary>
        protected virtual IEnumerable<NsMisuraViewWithType> GetNewMeasurements()
        {
            return SelectedMeasurements;
        }

        bool ApplyCommand_CanExecute(object obj)
        {
            return CanAccept;
        }

        /// <summary>
        /// Clears the selection, then maps the element's stored measure ids onto loaded views; ids
        /// with no view in `_allMeasures` are dropped. When the element has no measures, the
        /// selection stays empty and `SelectAction` is not called.
        /// </summary>
        void SelectMisureByElement()
        {
            BaseLogged.log.Debug("Begin");

            try
            {
                SelectedMeasurements.Clear();

                var ids = ProjectElementSelected?.GetMeasures();
                if (ids != null && ids!.Count() > 0)
                {
                    var newMisure = new List<NsMisuraViewWithType>();
                    foreach (var id in ids!)
                    {
                        var mv = _allMeasures.FirstOrDefault(mv => mv.Misura.Id == id.Id);
                        if (mv != null)
                            newMisure.Add(mv);
                    }

                    InvokeSelectAction(newMisure);
                    OnPropertyChanged(nameof(CanAccept));
                    OnPropertyChanged(nameof(SelectedMeasurements));
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }

            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Rebuilds the views from the project's measurements, or from an empty list when there is
        /// no project. The view set here is unfiltered, so callers follow it with `FiltraMisure`.
        /// </summary>
        protected virtual void LoadFilteredSoundSession(IsolationMainVM mainVM)
        {
            BaseLogged.log.Debug("Begin");

            try
            {
                var misure = mainVM.CurrentProject?.GetAllMisure() ?? new List<Misura>();

                _allMeasures = misure.Select(m => new NsMisuraViewWithType(m, IsCheckedAction)).ToList();
                FilteredSoundSessions = new QueryableCollectionView(_allMeasures);
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }

            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Handed to the connection in `UpdateMeasurements`; only forwards to the base
        /// implementation.
        /// </summary>
        protected override void MeasureDownloaded(DateTime measureEnd, DateTime dateEnd, int categoryIndex, string misuraId, string sessionId)
        {
            base.MeasureDownloaded(measureEnd, dateEnd, categoryIndex, misuraId, sessionId);

        }

        private void SetPosition()
        {
            if (ProjectElementSelected is SourcePosition sp)
            {
                _selectedPosition = sp;
            }
            else if (ProjectElementSelected is MisurePosizione mp)
            {
                _selectedPosition = mp.Position;
            }
            else
            {
                _selectedPosition = new SourcePosition();
            }
        }

        /// <summary>
        /// Partitions, source positions and measurement slots are the only targets that accept
        /// measurements; derived classes may widen this.
        /// </summary>
        protected virtual bool UsefulProjectElement()
        {
            return _projectElementSelected is SourcePosition || _projectElementSelected is MisurePosizione || _projectElementSelected is BuildingPartition;
        }

        /// <summary>
        /// Combines the slot's path and its type label with a backslash, for example the path
        /// followed by "\" and the receiver label for a `Receiver` slot.
        /// </summary>
        string MisuraPosizioneLabel(MisurePosizione mp)
        {
            return mp.GetPath() + "\\" + MisuraPosizioneLabel(mp.MeasureType);
        }


        /// <summary>
        /// `None` and unknown values give an empty label, so a path built from them ends in a bare
        /// backslash.
        /// </summary>
        string MisuraPosizioneLabel(MeasureType measureType)
        {
            switch (measureType)
            {
                case MeasureType.None:
                    return string.Empty;
                case MeasureType.Emitter:
                    return Utility.LoadString(nameof(Resources.EmitterLabel));
                case MeasureType.Receiver:
                    return Utility.LoadString(nameof(Resources.ReceiverLabel));
                case MeasureType.ReceiverBGN:
                    return Utility.LoadString(nameof(Resources.ReceiverBgnLabel));
                case MeasureType.Reverbation:
                    return Utility.LoadString(nameof(Resources.ReverberationLabel));
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The first pass drops canceled measurements, measurements without octave metadata, and
        /// measurements whose band type does not match the building. Example: with an octave
        /// building, `Third` must be false, since false != true passes. It then applies averaging
        /// rules: reverberation uses time-based (non-averaged) data, and every other type uses
        /// averaged data. The result is a deferred query, so each later enumeration re-evaluates
        /// it.
        /// </summary>
        protected virtual void FiltraMisure()
        {
            BaseLogged.log.Debug("Begin");

            var misure = _allMeasures.Where(m =>
            {
                if (m.Misura.Status != ModifyStatus.Canceled)
                {
                    if (m.Misura.Metadata is OctaveMeasureDoc md)
                    {
                        if (md.Third != (_mainVM?.CurrentProject?.Building?.SpectreType == SpectreType.Octave))
                        {
                            //filtro in media o temporale - limitiamo l'uso temporale alle misure di rev
                            if (ProjectElementSelected is MisurePosizione mp)
                            {
                                // For a slot, the rule follows the slot's type: a reverberation
                                // slot takes non-averaged data, any other slot takes averaged
                                // data.
                                if (mp.MeasureType == MeasureType.Reverbation && !md.IsAverage || mp.MeasureType != MeasureType.Reverbation && md.IsAverage)
                                    return true;
                            }

                            // For elements other than a slot, the rule follows the measurement's
                            // own type instead of the slot's.
                            if (!(ProjectElementSelected is MisurePosizione) && m.MeasureType == MeasureType.Reverbation && !md.IsAverage)
                                return true;

                            return !(ProjectElementSelected is MisurePosizione) && m.MeasureType != MeasureType.Reverbation && md.IsAverage;
                        }
                    }
                }
                return false;
            });

            //calcolo banda larga in background
            _ = Task.Run(() =>
            {
                foreach (var m in misure)
                {
                    m.CalculateLivelloBandaLarga();
                }
            }).ContinueWith(t =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    FilteredSoundSessions.Refresh();
                }));
            });


            // With the compatibility option on, an unusable element shows an empty list, and a
            // usable one keeps only measurements that match it.
            if (ShowOnlyCompatibleMeasurements)
            {
                if (!UsefulProjectElement())
                {
                    misure = new List<NsMisuraViewWithType>();
                }
                else
                {
                    misure = misure.Where(m =>
                        {
                            if (ProjectElementSelected is MisurePosizione mp)
                            {
                                // A slot rejects a measurement whose type differs unless it is
                                // already assigned there. It also rejects one that names a
                                // position other than the slot's own.
                                if (m.MeasureType != mp.MeasureType && !mp.Misure.Any(mm => m.Id == mm.Id) || (!string.IsNullOrEmpty(m.SourcePosition) && m.SourcePosition != mp.Position.Name))
                                    return false;

                                return true;
                            }

                            if (ProjectElementSelected is SourcePosition si)
                            {
                                // A source position rejects an untyped measurement unless the
                                // position already holds it. It also rejects one that names a
                                // different position.
                                if ((m.MeasureType == MeasureType.None && si.GetMeasure(m.Id) == null) || (!string.IsNullOrEmpty(m.SourcePosition) && m.SourcePosition != si.Name)) return false;

                                return true;
                            }

                            if (ProjectElementSelected is BuildingPartition bp)
                            {
                                // A partition keeps only typed measurements that name one of its
                                // own positions.
                                if (m.MeasureType != MeasureType.None && bp.Posizioni.Any(p => p.Name == m.SourcePosition))
                                    return true;

                                return false;
                            }

                            return false;

                        });
                }

            }

            SetSelectable(misure);

            // The selection is copied before the view is replaced, so it can be reapplied through
            // `InvokeSelectAction` afterwards.
            var selected = SelectedMeasurements.ToList();
            FilteredSoundSessions = new QueryableCollectionView(misure);

            InvokeSelectAction(selected);

            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Sets `IsSelectable` by element kind. A slot allows averaged data for non-reverberation
        /// types and non-averaged data for reverberation. Other element kinds leave the flag
        /// unchanged.
        /// </summary>
        private void SetSelectable(IEnumerable<NsMisuraViewWithType> misure)
        {
            foreach (var m in misure)
            {
                if (ProjectElementSelected is BuildingPartition bp)
                {
                    m.IsSelectable = bp.Posizioni.Any(p => p.Name == m.SourcePosition) && m.MeasureType != MeasureType.None;
                }

                if (ProjectElementSelected is SourcePosition si)
                {
                    m.IsSelectable = m.MeasureType != MeasureType.None;
                }

                if (ProjectElementSelected is MisurePosizione mp)
                {
                    m.IsSelectable = mp.MeasureType != MeasureType.Reverbation && m.Misura.Metadata is OctaveMeasureDoc md && md.IsAverage ||
                        mp.MeasureType == MeasureType.Reverbation && m.Misura.Metadata is OctaveMeasureDoc md1 && !md1.IsAverage;
                }
            }
        }

        /// <summary>
        /// Notifies the external handler first, then replaces the selection with a new collection
        /// built from `selected`.
        /// </summary>
        private void InvokeSelectAction(IEnumerable<NsMisuraViewWithType> selected)
        {
            SelectAction?.Invoke(selected);
            this.SelectedMeasurements = new RadObservableCollection<NsMisuraViewWithType>(selected);
        }

        /// <summary>
        /// The selection is cleared even when the same element is reported again; the setter then
        /// sees no change and does not reload it.
        /// </summary>
        private void ProjectVM_SelectionChanged(IBuildingElement element)
        {
            this.SelectedMeasurements.Clear();
            ProjectElementSelected = element;
        }

        public Func<IsolationMainVM, bool> DownloadMeasurementsAction { get; set; }
        public Action<IEnumerable<NsMisuraViewWithType>> SelectAction
        {
            get
            {
                return _selectAction;
            }
            // A new handler immediately receives the current element's stored measurements through
            // `SelectMisureByElement`.
            set
            {
                if (_selectAction != value)
                {
                    _selectAction = value;
                    SelectMisureByElement();
                }
            }
        }

        [JsonIgnore]
        public Func<string, bool, Dl5OrDodlFiles> GetDl5OrDodlFile { get; set; }
    }
}
