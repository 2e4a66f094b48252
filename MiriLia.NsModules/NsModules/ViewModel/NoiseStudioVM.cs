/*
 * Downloads sound measurements from a GraphQL service into Dl5 objects, either from sessions the
 * user picks in a workspace or by uploading a local file and downloading the sessions it produces.
 * Workspaces and sound sessions are loaded into bound collections. Commands set the selected
 * session or measure and a DownloadFilter, and DownloadMisura then configures the shared
 * NoiseStudioConnection and starts one category. The connection calls back into MeasureDownloaded,
 * which chains to the next enabled category or ends the session, and into EndDownload, which
 * starts the next queued session or hands the collected Misurazioni to the parent. These steps are
 * linked by shared state (_filter, _currentCategory, the busy flags and an AutoResetEvent), so
 * they must run in that order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MiriLia.NsModules.Model.GraphQLCodeGen;
using MiriLia.NsModules.Model.GraphQLCodeGen.Types;
using MiriLia.NsModules.ResourceDictionaries.Interface;
using MiriLia.NsUtility;
using GraphQL;
using Newtonsoft.Json;
using MiriLia.NsModules.F;
using NsUtility;
using Microsoft.FSharp.Collections;
using Utility = MiriLia.NsModules.ResourceDictionaries.Utility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// Each instance owns one connection and one queue of sessions. After the first category
    /// starts, the callbacks wired in the constructor are what advance a download.
    /// </summary>
    public class NoiseStudioVM : ViewModelBase
    {
        protected MainWindowViewModel _mainVM;
        /// <summary>
        /// Set by GetDownloadFilter, DownloadSession or the workspace command, and read by
        /// DownloadMisura for the date range and time zone, so whoever starts a download must set
        /// it first.
        /// </summary>
        protected DownloadFilter _filter;
        /// <summary>
        /// Category whose download is running; MeasureDownloaded disables it once its data reaches
        /// the filter end.
        /// </summary>
        private NsSoundMeasureCategory _currentCategory;
        /// <summary>
        /// Has two cases. A server download needs at least one collected Dl5 and no category still
        /// running. A file upload needs an existing file under 1048576 bytes (1 MiB) and a chosen
        /// workspace, so a 2,000,000-byte file fails. It has no backing field and reads the disk
        /// each time, so the FilePath and SelectedWorkSpace setters and the download steps raise
        /// its change notice.
        /// </summary>
        [JsonIgnore] public bool CanAccept { get { return (!FromFile && Misurazioni?.Count > 0 && !_onMisuraDownload) || (FromFile && !string.IsNullOrEmpty(FilePath) && File.Exists(FilePath) && new FileInfo(FilePath).Length < 1048576 && SelectedWorkSpace != null); } }

        protected NoiseStudioConnection _nsc;
        private INoiseStudioParent _newProjectVM;
        /// <summary>
        /// Set by the workspace command so that DownloadAllMeasuresCommand keeps the filter already
        /// built instead of asking the view; it is cleared when read.
        /// </summary>
        private bool _onWsDownload;
        /// <summary>
        /// True while a category chain runs. DownloadMisura sets it, the end of the chain clears
        /// it, and it keeps CanAccept false meanwhile.
        /// </summary>
        private bool _onMisuraDownload;
        /// <summary>
        /// Value returned by WaitCursor(true) when a session starts, passed back to WaitCursor when
        /// that session's chain ends.
        /// </summary>
        private bool _waitCursor;
        private NsSoundSession _SelectedSession;
        [JsonIgnore] public NsSoundSession SelectedSession { get { return _SelectedSession; } set { _SelectedSession = value; OnPropertyChanged("SelectedSession"); } }
        private NsSoundMeasureCategory _selectedMeasure;
        [JsonIgnore] public NsSoundMeasureCategory SelectedMeasure { get { return _selectedMeasure; } set { _selectedMeasure = value; OnPropertyChanged("SelectedMeasure"); } }
        private NsWorkspace _selectedWorkSpace;
        [JsonIgnore] public NsWorkspace SelectedWorkSpace { get { return _selectedWorkSpace; } set { _selectedWorkSpace = value; OnPropertyChanged("SelectedWorkSpace"); OnPropertyChanged("CanAccept"); } }
        /// <summary>
        /// Collected Dl5 results, handed to the connection in the constructor and given to the
        /// parent by EndDownload once no session is left.
        /// </summary>
        [JsonIgnore] public ConcurrentDictionary<string, Dl5> Misurazioni { get; internal set; } = new ConcurrentDictionary<string, Dl5>();
        private ObservableCollection<NsWorkspace> _workspaces = new ObservableCollection<NsWorkspace>();
        [JsonIgnore] public ObservableCollection<NsWorkspace> Workspaces { get { return _workspaces; } set { _workspaces = value; OnPropertyChanged("Workspaces"); } }
        private ObservableCollection<NsSoundSession> _soundSessions = new ObservableCollection<NsSoundSession>();
        [JsonIgnore] public ObservableCollection<NsSoundSession> SoundSessions { get { return _soundSessions; } set { _soundSessions = value; OnPropertyChanged("SoundSessions"); } }
        private bool _IsBusy;
        [JsonIgnore] public bool IsBusy { get { return _IsBusy; } set { _IsBusy = value; OnPropertyChanged("IsBusy"); } }
        private string _BusyMessage = Utility.LoadString("BusyMessageDef");
        [JsonIgnore] public string BusyMessage { get { return _BusyMessage; } set { _BusyMessage = value; OnPropertyChanged("BusyMessage"); } }
        private bool _fromFile;
        [JsonIgnore] public bool FromFile { get { return _fromFile; } set { _fromFile = value; OnPropertyChanged("FromFile"); } }
        private string _filePath = string.Empty;
        public string FilePath { get { return _filePath; } set { _filePath = value; OnPropertyChanged("FilePath"); OnPropertyChanged("CanAccept"); } }

        /// <summary>
        /// Ids of finished measures, added by MeasureDownloaded and checked by
        /// DownloadMeasureCommand_CanExecute to turn off repeat downloads.
        /// </summary>
        private List<string> _downloadedMisure = new List<string>();
        /// <summary>
        /// Sessions found after a file upload; DownloadSession takes one from the front for each
        /// EndDownload.
        /// </summary>
        private List<NsSoundSession> _soundSession2Download = new List<NsSoundSession>();
        /// <summary>
        /// Starts signalled so the first workspace task passes. Being an AutoResetEvent, each Set
        /// releases one waiting task, which makes workspace sessions download one after another.
        /// </summary>
        protected AutoResetEvent _eventSoundSessionDownloaded = new AutoResetEvent(true);
        /// <summary>
        /// Taken from the logged user's client URL in the constructor and used for every GraphQL
        /// call.
        /// </summary>
        private string GraphQLEndpoint = string.Empty;
        private object _soundSessionLock = new Object();
        [JsonIgnore] public MainWindowViewModel MainVM => _mainVM;


        public NoiseStudioVM() { }
        /// <summary>
        /// Workspaces come from the caller when given. Otherwise LoadWorkspaces starts and returns
        /// at its first await, so Workspaces may fill in after the constructor ends. The connection
        /// receives the four callbacks that drive the download chain.
        /// </summary>
        public NoiseStudioVM(MainWindowViewModel mainVM, bool fromFile, INoiseStudioParent parent, IEnumerable<NsWorkspace> workspaces = null)
        {

            _mainVM = mainVM;
            _newProjectVM = parent;
            GraphQLEndpoint = _mainVM.License.LoggedUser.Client.Url;

            if (workspaces == null)
            {
                LoadWorkspaces();
            }
            else
            {
                Workspaces = new ObservableCollection<NsWorkspace>(workspaces);
            }


            _nsc = new NoiseStudioConnection(_mainVM.License.LoggedUser)
            {
                ChunkDownloaded = ChunkDownloaded,
                MeasureDownloaded = MeasureDownloaded,
                TimestampDownloaded = TimestampDownloaded,
                EndDownload = EndDownload,
                Misurazioni = Misurazioni
            };
            // The last file path is restored from the NoiseStudio form settings when they exist;
            // setting it also refreshes CanAccept.
            FromFile = fromFile;
            if (Configurator.Instance?.MainSettings2?.FormsConfig?.NoiseStudio != null)
                FilePath = Configurator.Instance.MainSettings2.FormsConfig.NoiseStudio.FilePath;
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it, so every failure is caught and
        /// logged here and the parent's busy state is cleared.
        /// </summary>
        public async void UploadAndDownloadDl5()
        {
            if (CanAccept)
            {
                try
                {
                    if (!string.IsNullOrEmpty(SelectedWorkSpace?.Id) && _newProjectVM is not null && _nsc is not null && _mainVM is not null)
                    {

                        // Taken before the upload so the sessions it creates can be recognised
                        // afterwards.
                        var createdAt = DateTime.UtcNow;
                        _newProjectVM.BusyMessage = string.Format(Utility.LoadString("BusyMessageUploadDL5"), FilePath);
                        var ret = _nsc.UploadFile(FilePath, SelectedWorkSpace.Id, _mainVM.License.LoggedUser.Token);
                        // An empty result means the upload returned no job id, and only the parent's
                        // busy state is cleared.
                        if (!string.IsNullOrEmpty(ret))
                        {
                            SoundSessionsConvertJob job;
                            // Polls the workspace jobs until the upload's job is gone or its kind
                            // is no longer RUNNING; a null job list also ends the loop.
                            do
                            {
                                var jobs = await _nsc.GetWorkspaceJobs(SelectedWorkSpace.Id);
                                job = jobs?.FirstOrDefault(j => j.id == ret);
                            } while (job != null && job.kind == "RUNNING");
                            // Reloads sessions so the ones created by the conversion are in
                            // SoundSessions before filtering.
                            LoadSoundSession(SelectedWorkSpace.Id);
                            // A session matches when its source equals the file name, ignoring
                            // case, and it was created no more than 10 seconds before createdAt.
                            // E.g. with createdAt 12:00:00, a session created at 11:59:55 matches
                            // and one at 11:59:49 does not.
                            _soundSession2Download = SoundSessions?.Where(sound => sound.Internal.source.Equals(Path.GetFileName(FilePath), StringComparison.CurrentCultureIgnoreCase) && createdAt <= sound.Internal.createdAt.AddSeconds(10)).ToList();
                            if (_soundSession2Download?.Count() > 0)
                            {
                                // Starts the first session; EndDownload takes the rest from the
                                // queue.
                                DownloadSession();
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    SetNewProjectBusy(false);
                                });
                            }
                        }
                        else
                        {
                            SetNewProjectBusy(false);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    SetNewProjectBusy(false);
                    BaseLogged.log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Created on first read and reused, so every binding shares one instance.
        /// </summary>
        private RelayCommand _LoadSoundSessionsCommand;
        [JsonIgnore]
        public RelayCommand LoadSoundSessionsCommand
        {
            get
            {
                if (_LoadSoundSessionsCommand is null)
                {
                    _LoadSoundSessionsCommand = new RelayCommand(LoadSoundSessionsCommand_Execute, (obj) => { return true; });
                }

                return _LoadSoundSessionsCommand;
            }
        }
        /// <summary>
        /// Ignores any parameter that is not a workspace.
        /// </summary>
        private void LoadSoundSessionsCommand_Execute(object obj)
        {
            if (obj is NsWorkspace w)
            {
                LoadSoundSession(w.Id);
            }
        }

        /// <summary>
        /// Supplied by the view. GetDownloadFilter returns the range to download, or null to stop.
        /// The progress delegates and BrowseForDl5 are skipped when null.
        /// </summary>
        [JsonIgnore] public Func<NoiseStudioVM, DownloadFilter> GetDownloadFilter { get; set; }
        [JsonIgnore] public Action<string, string, string, long> ProgressBar { get; set; }
        [JsonIgnore] public Action<long, string> ProgressTick { get; set; }
        [JsonIgnore] public Action ProgressEnd { get; set; }
        [JsonIgnore] public Func<string, string> BrowseForDl5 { get; set; }
        private RelayCommand _downloadMeasureCommand;
        [JsonIgnore]
        public RelayCommand DownloadMeasureCommand
        {
            get
            {
                if (_downloadMeasureCommand is null)
                {
                    _downloadMeasureCommand = new RelayCommand(DownloadMeasureCommand_Execute, DownloadMeasureCommand_CanExecute);
                }

                return _downloadMeasureCommand;
            }
        }
        /// <summary>
        /// Selects the measure, then finds its owning session by looking for the measure id in the
        /// session list that matches its kind. An unknown kind gives no session, and
        /// DownloadSingolaMisura then does nothing.
        /// </summary>
        private void DownloadMeasureCommand_Execute(object obj)
        {
            if (obj is NsSoundMeasureCategory soundMeasure)
            {
                SelectedMeasure = soundMeasure;

                SelectedSession = soundMeasure.Internal?.kind switch
                {
                    "SoundTimeSingleMeasure" => SoundSessions?.FirstOrDefault(s => s.Internal.timeSingleMeasures.Select(tsm => tsm.id).Contains(soundMeasure.Internal.id)),
                    "SoundTimeOctaveMeasure" => SoundSessions?.FirstOrDefault(s => s.Internal.timeOctaveMeasures.Select(tsm => tsm.id).Contains(soundMeasure.Internal.id)),
                    "SoundTimeThirdOctaveMeasure" => SoundSessions?.FirstOrDefault(s => s.Internal.timeThirdOctaveMeasures.Select(tsm => tsm.id).Contains(soundMeasure.Internal.id)),
                    _ => null
                };

                DownloadSingolaMisura();
            }
        }
        /// <summary>
        /// Uses the given session or else SelectedSession, asks the view for a filter and downloads
        /// SelectedMeasure alone.
        /// </summary>
        protected void DownloadSingolaMisura(NsSoundSession soundSession = null, int categoryIndex = -1, bool fromFile = false)
        {
            if (soundSession is null) soundSession = SelectedSession;

            if (soundSession is not null)
            {
                _filter = GetDownloadFilter?.Invoke(this);
                if (_filter != null)
                {
                    // Always passes -1, so a single-measure download never chains into the
                    // following categories. Reset as for a whole session, so that a measure
                    // downloaded before is asked again.
                    F.DownloadMisura.Reset();
                    DownloadMisura(soundSession, -1, false,MeasureType.SoundTimeMeasure);
                }
            }

        }
        /// <summary>
        /// Stays enabled unless the measure's id is already in _downloadedMisure. The id is built
        /// both with a 0,0 range and with the measure's own range. For time measures that range is
        /// the OADate days truncated to whole days, and for sample measures it is the first and
        /// last sample numbers. A parameter that is not a measure category leaves the command
        /// enabled.
        /// </summary>
        private bool DownloadMeasureCommand_CanExecute(object obj)
        {
            bool ret = true;

            if (obj is NsSoundMeasureCategory soundMeasure)
            {
                // Default range used when Internal is neither a time nor a sample measure.
                double filterDateStartDouble = DateTime.MinValue.ToOADate();
                double filterDateEndDouble = DateTime.MaxValue.ToOADate();

                var tm = soundMeasure.Internal as SoundTimeMeasure;
                if (tm != null) //NB. il casting di un null ritorna un null.
                {
                    filterDateStartDouble = tm.minTimestamp.ToOADate();
                    filterDateEndDouble = tm.maxTimestamp.ToOADate();
                }

                var sm = soundMeasure.Internal as SoundSampleMeasure;
                if (sm != null) //NB. il casting di un null ritorna un null.
                {
                    filterDateStartDouble = sm.minSample;
                    filterDateEndDouble = sm.maxSample;
                }


                ret = _downloadedMisure.IndexOf(GetMisuraId(0, 0, soundMeasure)) < 0 &&
                    _downloadedMisure.IndexOf(GetMisuraId((long)filterDateStartDouble, (long)filterDateEndDouble, soundMeasure)) < 0;
            }

            return ret;
        }


        private RelayCommand _DownloadAllMeasuresCommand;
        [JsonIgnore]
        public RelayCommand DownloadAllMeasuresCommand
        {
            get
            {
                if (_DownloadAllMeasuresCommand is null)
                {
                    _DownloadAllMeasuresCommand = new RelayCommand(DownloadAllMeasuresCommand_Execute);
                }

                return _DownloadAllMeasuresCommand;
            }
        }

        /// <summary>
        /// Starts the whole chain for one session from category 0. A filter is asked from the view
        /// only when not in file mode and not called by the workspace command; otherwise the caller
        /// must already have set _filter. The flag is consumed here, so the next plain call asks
        /// again.
        /// </summary>
        private void DownloadAllMeasuresCommand_Execute(object obj)
        {
            if (obj is NsSoundSession soundSession)
            {
                try
                {



                    SelectedSession = soundSession;
                    if (!_fromFile && !_onWsDownload)
                        _filter = GetDownloadFilter?.Invoke(this);
                    _onWsDownload = false;
                    if (_filter != null)
                    {
                        _waitCursor = MainVM?.ComandiGrafici.WaitCursor((true)) ?? false;
                        F.DownloadMisura.Reset();
                        DownloadMisura(SelectedSession, 0, _fromFile,MeasureType.SoundTimeMeasure);
                        soundSession.DownloadEnable = false;
                    }
                }
                catch (System.Exception e)
                {
                    BaseLogged.log.Error(e);
                }
            }
        }


        [JsonIgnore]
        public RelayCommand BrowseForDl5Command
        {
            get
            {
                if (_BrowseForDl5Command is null)
                {
                    _BrowseForDl5Command = new RelayCommand(BrowseForDl5Command_Execute, BrowseForDl5Command_CanExecute);
                }

                return _BrowseForDl5Command;
            }
        }
        /// <summary>
        /// Falls back to SelectedMeasure when no category is given; a null category passes null on.
        /// </summary>
        private string GetMisuraId(long filterDateStart, long filterDateEnd, NsSoundMeasureCategory category = null)
        {
            if (category is null) category = SelectedMeasure;
            return NoiseStudioConnection.GetMisuraId(filterDateStart, filterDateEnd, category?.Internal);
        }

        private string GetSessionId(long filterDateStart, long filterDateEnd)
        {
            return NoiseStudioConnection.GetSessionId(SelectedSession?.Internal, filterDateStart, filterDateEnd);
        }
        private RelayCommand _BrowseForDl5Command;
        /// <summary>
        /// Opens the picker in the current file's folder when there is one. An empty or cancelled
        /// result keeps the old path; a new path refreshes CanAccept through the setter.
        /// </summary>
        private void BrowseForDl5Command_Execute(object obj)
        {
            try
            {
                string currentFolder = string.Empty;
                if (!string.IsNullOrEmpty(FilePath))
                    currentFolder = System.IO.Path.GetDirectoryName(FilePath) ?? string.Empty;

                var file = BrowseForDl5?.Invoke(currentFolder);
                if (!string.IsNullOrEmpty(file))
                    FilePath = file;

            }
            catch (System.Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
        }
        private bool BrowseForDl5Command_CanExecute(object obj)
        {
            return true;
        }

        private RelayCommand _DownloadWorkspaceCommand;
        public RelayCommand DownloadWorkspaceCommand
        {
            get
            {
                if (_DownloadWorkspaceCommand is null)
                {
                    _DownloadWorkspaceCommand = new RelayCommand(DownloadWorkspaceCommand_Execute, DownloadWorkspaceCommand_CanExecute);
                }
                return _DownloadWorkspaceCommand;
            }
        }
        /// <summary>
        /// Queues one task per session. Each task holds a thread-pool thread while it waits on the
        /// event, so sessions start one at a time, but which waiting task is released next is not
        /// tied to the list order.
        /// </summary>
        private void DownloadWorkspaceCommand_Execute(object obj)
        {
            if (SoundSessions.Count > 0)
            {
                foreach (var session in SoundSessions)
                {
                    Task.Run(() =>
                    {
                        this._eventSoundSessionDownloaded.WaitOne(); //Aspetto la fine del precedente download delle singole misure.
                        // Written only after the wait, so the filter and flag belong to the
                        // session about to start.
                        _filter = new DownloadFilter(session);
                        _onWsDownload = true;

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DownloadAllMeasuresCommand.Execute(session); //Avvio il download delle singole misure.
                        });
                    });
                }
            }
        }
        private bool DownloadWorkspaceCommand_CanExecute(object obj)
        {
            return SoundSessions?.Count > 0;
        }

        /// <summary>
        /// Pops the next queued session, gives it a default filter and starts it. Returns false
        /// when the queue is empty, which EndDownload takes as the end of the whole upload.
        /// </summary>
        private bool DownloadSession()
        {
            bool ret = (_soundSession2Download.Count > 0);
            if (ret && _newProjectVM is not null)
            {
                var s = _soundSession2Download[0];
                _soundSession2Download.RemoveAt(0);
                _filter = new DownloadFilter(s);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    return _newProjectVM.BusyMessage = Utility.LoadString("BusyMessageLoadDL5");
                });
                DownloadAllMeasuresCommand.Execute(s); //Avvio il download delle singole misure.
            }

            return ret;
        }

        /// <summary>
        /// Does nothing without a parent view model.
        /// </summary>
        private void SetNewProjectBusy(bool isBusy = true)
        {
            if (_newProjectVM is not null)
            {
                _newProjectVM.IsBusy = isBusy;
            }
        }

        /// <summary>
        /// Loads workspaces through the F# module and replaces the bound collection in one
        /// assignment, so the view sees a single change.
        /// </summary>
        private void LoadWorkspacesF()
        {
            FSharpList<Workspace> workspaces = 
                NoiseStudioConnection2.loadWorkspaces(_mainVM?.License.LoggedUser.Token, GraphQLEndpoint);
            Workspaces = new ObservableCollection<NsWorkspace>(workspaces.Select(ws => new NsWorkspace(ws)));

        }
        /// <summary>
        /// Passes the token, endpoint and login details to the F# loader. SoundSessions is replaced
        /// only when at least one session comes back, so an empty or failed load leaves the
        /// previous list. The wait cursor is turned off in finally whatever happens.
        /// </summary>
        protected virtual void LoadSoundSession(string wsId)
        {
            try
            {
                _mainVM?.ComandiGrafici.WaitCursor((true));

                var soundSessions =
					NoiseStudioConnection2.loadSoundSession(
						_mainVM?.License.LoggedUser.Token
						, GraphQLEndpoint
                        , wsId
                        , _mainVM?.License.LoggedUser.Client?.UrlLogin
                        , _mainVM?.License.LoggedUser.UserName
                        , NoiseStudioUser.GetPassword()
                        , _mainVM?.License.LoggedUser.AuthenticationString
                    );

				if (soundSessions is not null && soundSessions.Count() > 0)
				{
					SoundSessions = new ObservableCollection<NsSoundSession>(soundSessions.Select(
											e => new NsSoundSession(e, wsId)));
				}
            }
            catch (System.Exception e)
            {
                BaseLogged.log.Error(e);
            }
            finally
            {
                _mainVM?.ComandiGrafici.WaitCursor((false));
            }
        }
        /// <summary>
        /// Started from the constructor. It asks the schema for the Workspace fields, builds the
        /// query from them plus each workspace's session ids, and sorts by newest update first,
        /// then oldest creation. Errors are only logged, leaving Workspaces as it was.
        /// </summary>
        private async void LoadWorkspaces()
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                // A null field list becomes empty, so the query still asks for session ids.
                string fieldQuery = await MiriLia.NsUtility.GraphQL.FieldsOfType(nameof(Workspace), GraphQLEndpoint, _mainVM?.License.LoggedUser.Token) ?? string.Empty;
                string query = "{viewer{workspaces{edges{node{" + fieldQuery + @"soundSessions{edges{node{id}}}}}}}}";
                BaseLogged.log.Debug(query);
                var response = await MiriLia.NsUtility.GraphQL.SendGraphQLQuery<Query>(query, GraphQLEndpoint, _mainVM?.License.LoggedUser.Token);
                // An empty result keeps the current list.
                if (response?.Data?.viewer?.workspaces.edges.Count > 0)
                {
                    var ws = response.Data.viewer.workspaces.edges.Select(e => new NsWorkspace(e.node));
                    Workspaces = new ObservableCollection<NsWorkspace>(ws.OrderByDescending(w => w.updatedAt).ThenBy(w => w.createdAt));
                }
            }
            catch (System.Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
        }

        /// <summary>
        /// Configures the shared connection from _filter and the session, then starts one category.
        /// Returns the connection's result, or false when nothing was started or an error was
        /// logged.
        /// </summary>
        protected virtual bool DownloadMisura(NsSoundSession misura, int categoryIndex = -1, bool fromFile = false, MeasureType measureType = MeasureType.SoundTimeMeasure, string? sourcePosition = null)
        {

            BaseLogged.log.Debug("Begin");
            bool ret = false;
            _onMisuraDownload = true;
            try
            {
                if (misura is not null)
                {
                    var category = SelectedMeasure;
                    // A non-negative index selects the first enabled category of the session from
                    // that index on; -1 keeps the measure the user chose.
                    if (categoryIndex > -1)
                    {
                        // E.g. with categories [disabled, enabled, enabled] and index 0, the loop
                        // stops at 1. If none is enabled from the index on, category becomes null.
                        while (categoryIndex < misura.SoundMeasureCategory.Count && misura.SoundMeasureCategory[categoryIndex]?.DownloadEnable != true)
                            categoryIndex++;
                        category = categoryIndex < misura.SoundMeasureCategory.Count ? misura.SoundMeasureCategory[categoryIndex] : null;
                        // With no category left, the chain ends here the same way
                        // MeasureDownloaded ends it after the last category: it releases the next
                        // workspace task, clears the flag and restores the cursor.
                        if (category is null)
                        {
                            _eventSoundSessionDownloaded.Set();
                            _onMisuraDownload = false;
                            MainVM?.ComandiGrafici.WaitCursor(_waitCursor);
                        }
                    }

                    _currentCategory = category;

                    if (category?.DownloadEnable == true && _filter != null && _nsc is not null)
                    {
                        _nsc.DateStart = _filter.DateStart;
                        _nsc.DateEnd = _filter.DateEnd;
                        // Total span of the session. A zero span becomes 1000 microseconds (1 ms),
                        // so it is never zero.
                        _nsc.DurataComplessiva = misura.MaxTimestampZone - misura.MinTimestampZone;
                        if (_nsc.DurataComplessiva == TimeSpan.Zero)
                            _nsc.DurataComplessiva = TimeSpan.FromMicroseconds(1000);
                        _nsc.FirstMeasureTs = misura.MinTimestampZone;
                        _nsc.TimeZoneId = _filter.TimeZone ?? string.Empty;
                        _nsc.SelectedSession = misura.Internal;
                        _nsc.SelectedWorkspace = SelectedWorkSpace?.Internal;
                        // Every category with data is passed, not just the one being downloaded.
                        _nsc.SoundMeasureCategory = misura.SoundMeasureCategory.Where(smc => smc.Internal is not null).Select(smc => smc.Internal).ToList();
                        _nsc.MeasureType = measureType;
                        _nsc.SourcePosition = sourcePosition;
                        BaseLogged.log.Debug($"Downlolad: {category.Name}, {categoryIndex}");


                        ret = _nsc.DownloadMisura(category.Internal, categoryIndex, misura.Internal, fromFile);

                    }
                    // _onMisuraDownload may have changed, so CanAccept is re-evaluated.
                    OnPropertyChanged("CanAccept");
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            BaseLogged.log.Debug("End");
            return ret;
        }

        /// <summary>
        /// Sets up the progress bar for a category. The title carries the measure kind and the
        /// label carries the filter range, and timestamp is passed through as the last argument.
        /// </summary>
        private void TimestampDownloaded(long timestamp, SoundMeasure category, DateTime dateStart, DateTime dateEnd)
        {
            ProgressBar?.Invoke(Utility.LoadString("DownloadMeasurePBTitle") + " - " + category.kind,
                                                    string.Format(Utility.LoadString("DownloadMeasurePBLabel"), dateStart, dateEnd),
                                                    string.Format(Utility.LoadString("DownloadMeasurePBProgress"), dateStart),
                                                    timestamp
                                                    );

        }

        /// <summary>
        /// Runs for each finished category. Its id is recorded for CanExecute, and the category is
        /// disabled when its data reached the filter end. A non-negative index below the last one
        /// starts the next category on the UI thread; anything else ends the chain.
        /// </summary>
        protected virtual void MeasureDownloaded(DateTime measureEnd, DateTime dateEnd, int categoryIndex, string misuraId, string sessionId)
        {
            BaseLogged.log.Debug($"Begin - categoryIndex: {categoryIndex}");
            if (SelectedSession != null)
            {
                if (measureEnd >= dateEnd && _currentCategory != null)
                {
                    _currentCategory.DownloadEnable = false;
                }

                _downloadedMisure.Add(misuraId);

                // E.g. with 3 categories, index 0 or 1 continues with 1 or 2. Index 2, or -1 from
                // a single-measure download, ends the chain. DownloadMisura then skips disabled
                // categories.
                if (categoryIndex > -1 && categoryIndex < SelectedSession.SoundMeasureCategory.Count - 1)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DownloadMisura(SelectedSession, ++categoryIndex, _fromFile);
                    });
                }
                else
                {
                    _eventSoundSessionDownloaded.Set(); //Segnalo la fine del download delle singole misure.
                    _onMisuraDownload = false;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MainVM?.ComandiGrafici.WaitCursor(_waitCursor);
                    });
                }
            }
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Advances the progress by the gap between the latest timestamp and the previous one, both
        /// converted in the given time zone, so the ticks add up to the span covered.
        /// </summary>
        protected virtual void ChunkDownloaded(DateTime maxTimestamp, string timeZone, DateTime lastDatetime)
        {
            BaseLogged.log.Debug("Begin");
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProgressTick?.Invoke(maxTimestamp.DateTimeToUnixTimeStamp(timeZone) - lastDatetime.DateTimeToUnixTimeStamp(timeZone),
                string.Format(Utility.LoadString("DownloadMeasurePBProgress"), maxTimestamp));
            });
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Runs when the connection finishes a session. On the UI thread it closes the progress bar
        /// and starts the next queued session. When none is left, it clears the parent's busy state
        /// and, if any Dl5 was collected, gives them all to the parent as Dl5ToLoad. CanAccept is
        /// raised afterwards, outside the dispatcher call.
        /// </summary>
        protected virtual void EndDownload()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProgressEnd?.Invoke();

                if (DownloadSession() == false)
                {
                    SetNewProjectBusy(false);
                    if (_newProjectVM is not null)
                    {
                        if (Misurazioni?.Values?.Count > 0)
                        {
                            _newProjectVM.Dl5ToLoad = new ObservableCollection<Dl5>(Misurazioni.Values);
                        }
                    }
                }
            });
            OnPropertyChanged("CanAccept");
        }
    }

}
