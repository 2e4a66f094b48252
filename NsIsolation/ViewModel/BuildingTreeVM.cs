/*
 * Lets users drop room sound sessions onto measurement positions in a tree of isolation projects,
 * then attaches each downloaded measure to every position it was dropped on. The tree reads and
 * writes the project list of the main view model's ProjectVM. A drop records the target position
 * under the session Id, points RoomMeasurements' download callback at DownloadedMeasure and starts
 * the download. When the callback arrives, each recorded position either gets a light
 * OctaveMeasureDoc entry in Misure2 on the UI thread, or, with immediate parsing, has the full
 * data loaded into the current project by ParsingMeasure.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.View;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Data;
#nullable enable
namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class BuildingTreeVM : ViewModelBase
    {
		private IsolationMainVM _mainvM;
		/// <summary>
		/// Positions waiting for a download, keyed by the dropped session's Id. Dropping session A
		/// on P and then on Q gives {A: [P, Q]}, so A's download reaches both. Dropping A on P
		/// twice lists P twice.
		/// </summary>
		private Dictionary<string, List<MisurePosizione>> _posizioniPerMisura = new Dictionary<string, List<MisurePosizione>>();
        /// <summary>
        /// ParsingMeasure looks for an existing document and adds one if none is found, so two
        /// downloads finishing together must not both run that step at once.
        /// </summary>
        private object _lockParsingMeasure = new object();
		/// <summary>
		/// Chosen at construction: false adds a reference entry to Misure2, true parses the data
		/// into the project at once.
		/// </summary>
		private bool _parsingImmediate;


        public BuildingTreeVM(IsolationMainVM mainVM, RoomMeasurementsVM? roomMeasurements = null, bool parsingImmediate = false)
        {
			_mainvM = mainVM;
			this.RoomMeasurements = roomMeasurements;
			_parsingImmediate = parsingImmediate;
        }

		/// <summary>
		/// Forwards to the main view model, so every tree built on the same main view model shares
		/// one project list.
		/// </summary>
		[JsonIgnore]
		public ProjectVM ProjectVM
		{
			get { return _mainvM.ProjectVM; }
			set { _mainvM.ProjectVM = value; }
		}

		[JsonIgnore]
        public RadObservableCollection<IsolationProject> TreeProjects
		{
			get
			{
                // Builds a new collection on every read and converts each project with 'as', so a
                // project that is not an IsolationProject appears as a null entry. Changes to the
                // returned collection do not reach ProjectVM.Projects; assign the property to
                // change them.
                return new RadObservableCollection<IsolationProject>(
                    this.ProjectVM.Projects.Select(
                        p => p as IsolationProject
                    )
                );

            }
            set
			{
				this.ProjectVM.Projects = new (value.Select(p => (NsProject)p));
				base.OnPropertyChanged("TreeProjects");
				// The wizard's tree control binds the main view model's tree, which reads the same projects.
				if (_mainvM.BuildingTree != this)
					_mainvM.BuildingTree.OnPropertyChanged("TreeProjects");
			}
        }
        public RoomMeasurementsVM? RoomMeasurements { get; set; }
        /// <summary>Set by the building's settings: a dropped session has reached a position.</summary>
        public Action? MisuraAggiunta { get; set; }
        #region commands
        private RelayCommand? _PreviewDropCommand;
        public RelayCommand PreviewDropCommand
        {
            get
            {
                if (this._PreviewDropCommand == null)
                {
                    _PreviewDropCommand = new RelayCommand(new Action<object>(PreviewDropCommand_Execute), new Predicate<object>(PreviewDropCommand_CanExecute));
                }

                return _PreviewDropCommand;
            }
        }

        /// <summary>
        /// Acts only when the argument is a DragEventArgs carrying an enumerable under "DragData",
        /// the element under the pointer has a MisurePosizione as DataContext, and RoomMeasurements
        /// is set; otherwise the drop does nothing. Drag items that are not RoomSoundSession are
        /// skipped.
        /// </summary>
        private void PreviewDropCommand_Execute(object obj)
        {
            if (obj is DragEventArgs args && args.Data.GetData("DragData") is IEnumerable<object> drags && 
                (args.OriginalSource as FrameworkElement)?.DataContext is MisurePosizione pos && this.RoomMeasurements != null)
            {
                foreach (var drag in drags)
                {
                    if (drag is RoomSoundSession rss)
                    {
                        this.RoomMeasurements.RoomMeasureDownloaded = DownloadedMeasure;
                        if (!_posizioniPerMisura.ContainsKey(rss.Id))
                        {
                            _posizioniPerMisura.Add(rss.Id, new ());
                        }
                        // The position is recorded before the download starts, so
                        // DownloadedMeasure can find it even if the download reports back at once.
                        _posizioniPerMisura[rss.Id].Add(pos);
                        this.RoomMeasurements.DownloadRoomMeasure(rss);
                    }
                }
            }
        }

        /// <summary>
        /// The drop is always enabled; Execute does the filtering.
        /// </summary>
        private bool PreviewDropCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Download callback. It acts only when a position was recorded under the converted session
        /// id and Misurazioni holds data under the raw sessionId. Keys that are null are dropped
        /// from the snapshot so ToDictionary can build it.
        /// </summary>
        public void DownloadedMeasure(string misuraId, string sessionId)
        {
            if (this.RoomMeasurements != null)
            {
                var misurazioni = this.RoomMeasurements.Misurazioni
                        .Where(pair => pair.Key != null)
                        .ToDictionary(
                        pair => pair.Key,
                        pair => pair.Value
                    );

                var misuraFinalId = NoiseStudio.NdcNsConnection.NoiseStudioConnection
                    .TempIdToSessionId(sessionId);
                var mId = NoiseStudio.NdcNsConnection.NoiseStudioConnection.TempIdToSessionId(misuraId);

                if (_posizioniPerMisura.ContainsKey(misuraFinalId) && misurazioni.ContainsKey(sessionId))
                {
                    foreach (var p in _posizioniPerMisura[misuraFinalId])
                    {
                        if (!_parsingImmediate)
                        {
                            // Keyed by the raw sessionId, so a session downloaded again adds no
                            // second entry to the same position.
                            if (!p.TempMeasurements.ContainsKey(sessionId))
                            {
                                p.TempMeasurements.Add(sessionId, misurazioni[sessionId]);

                                // Invoke runs the collection change on the UI thread and waits for
                                // it to finish before moving to the next position.
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    p.Misure2.Add(new OctaveMeasureDoc
                                    {
                                        CloudSessionId = sessionId,
                                        CloudMeasureId = mId,
                                        name = misurazioni[sessionId].name ?? string.Empty,
                                        CloudWorkspace = misurazioni[sessionId].WorkspaceId ?? string.Empty,
                                        Id = misurazioni[sessionId].name ?? string.Empty,
                                    });
                                    // Assigns a fresh copy of the collection to the property, so
                                    // its setter receives a new instance that holds the entry just
                                    // added.
                                    p.Misure2 = new ObservableCollection<OctaveMeasureDoc>(p.Misure2);
                                    // Raised once for each entry added, after the entry is in
                                    // Misure2.
                                    MisuraAggiunta?.Invoke();
                                }));
                            }
                        }
                        else
                        {
                            // No TempMeasurements check here; ParsingMeasure skips measures the
                            // position already holds.
                            ParsingMeasure(misurazioni[sessionId], p, mId);
                        }
                    }
                }
            }
        }

        #endregion

        #region ExpandLevelCommand
        private RelayCommand? _expandLevelCommand;

        public RelayCommand ExpandLevelCommand
        {
            get
            {
                if (this._expandLevelCommand == null)
                {
                    _expandLevelCommand = new RelayCommand(new Action<object>(ExpandLevelCommand_Execute),
                        new Predicate<object>(ExpandLevelCommand_CanExecute));
                }

                return _expandLevelCommand;
            }
        }

        /// <summary>
        /// Only a string argument is passed on, and nothing happens while ExpandLevelAction is
        /// unset.
        /// </summary>
        private void ExpandLevelCommand_Execute(object obj)
        {
            if (obj is string strLevel)
            {
                this.ExpandLevelAction?.Invoke(strLevel);
            }
        }

        private bool ExpandLevelCommand_CanExecute(object obj)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Needs a current project and a position; otherwise it does nothing. It reuses the
        /// project's measure with the same cloud measure id and workspace, or loads the Dl5 as a
        /// new NsDocument. It then adds that document's octave and third-octave metadata to the
        /// position, skipping any already there with the same CloudMeasureId and CloudSessionId.
        /// </summary>
        public void ParsingMeasure(Dl5 dl5, MisurePosizione? p, string mId)
        {
            lock (_lockParsingMeasure)
            {
                if (_mainvM?.CurrentProject is not null && p is not null)
                {
                    var mis = this._mainvM.CurrentProject.GetAllMisure(null);
                    var misura = mis?.FirstOrDefault(m => m.Metadata.CloudMeasureId == mId && m.Metadata.CloudWorkspace == dl5.WorkspaceId);
                    NsDocument? misuraDoc = null;

                    if (misura is null)
                    {
                        // Stamps the id onto the first octave and third-octave config before
                        // loading, so the loaded data carries the same cloud measure id.
                        if (dl5.octaveMeasures?.config?.Length > 0)
                        {
                            dl5.octaveMeasures.config[0].CloudMeasureId = mId;
                        }

                        if (dl5.thirdOctaveMeasures?.config?.Length > 0)
                        {
                            dl5.thirdOctaveMeasures.config[0].CloudMeasureId = mId;
                        }

                        misuraDoc = new NsDocument(TimeSerie.LoadDl5(this._mainvM.CurrentProject.Id, dl5.name, dl5),
                            this._mainvM.CurrentProject, null,
                            null);
                        // The new document joins the project, so a later download of the same
                        // measure finds it at the lookup above instead of loading it again.
                        this._mainvM.CurrentProject.NsDocs.Add(misuraDoc);
                    }
                    else
                    {
                        misuraDoc = misura.Document;
                    }

                    if (misuraDoc is not null)
                    {
                        MeasureDoc? document;
                        foreach (var octaveMeasure in misuraDoc.CategoryMisure.OctaveMeasures)
                        {
                            document = octaveMeasure?.Metadata;
                            if (document is OctaveMeasureDoc omd)
                            {
                                var doc = p.Misure.FirstOrDefault(m =>
                                    m.CloudMeasureId == omd.CloudMeasureId && m.CloudSessionId == omd.CloudSessionId);
                                if (doc is null)
                                {
                                    p.AddOctave(omd);
                                }
                            }
                        }

                        foreach (var thirdOctaveMeasure in misuraDoc.CategoryMisure.ThirdOctaveMeasures)
                        {
                            document = thirdOctaveMeasure?.Metadata;
                            if (document is OctaveMeasureDoc omd)
                            {
                                var doc = p.Misure.FirstOrDefault(m =>
                                    m.CloudMeasureId == omd.CloudMeasureId && m.CloudSessionId == omd.CloudSessionId);
                                if (doc is null)
                                {
                                    p.AddOctave(omd);
                                }
                            }
                        }
                    }

                    // Runs on the UI thread while the lock is held. It realigns the position's
                    // Misure2 and reloads the processing tab with all project documents, then the
                    // project is marked modified.
                    Application.Current.Dispatcher.Invoke(new Action(() => { p.AllineaMisure2(); this._mainvM.ProcessingTab.SetMeasurements(this._mainvM.CurrentProject.NsDocs); }));
                    this._mainvM.CurrentProject.Status = ModifyStatus.Modified;
                }
            }
        }

        /// <summary>
        /// Returns null for a null selection. A project is matched by Id among the current tree
        /// projects. Any other object is passed to each non-null project in turn, and the first
        /// non-null answer is returned.
        /// </summary>
        internal object? GetTreeElement(object? selectedElement)
        {
            object? element = null;
            if (selectedElement is not null)
            {
                if (selectedElement is IsolationProject project)
                {
                    element = this.TreeProjects.FirstOrDefault(tp => tp?.Id == project.Id);
                }
                else
                {
                    foreach (var tp in this.TreeProjects)
                    {
                        if (tp is not null)
                        {
                            element = tp.GetTreeElement(selectedElement);
                            if (element is not null)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return element;
        }

        /// <summary>
        /// Receives the level string from ExpandLevelCommand.
        /// </summary>
        public Action<string>? ExpandLevelAction { get; set; }

    }
}
