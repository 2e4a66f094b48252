/*
 * Builds the measurement tab's view model from the current project's measures, hands it to the
 * building tree shared with the main view model, and lets the user assign sessions to the source
 * position given at construction. Assignment runs on a background task that starts session
 * downloads one at a time. An AutoResetEvent gates each download: the loop waits on it before
 * every download and once more after the last. The RoomMeasureDownloaded callback given to
 * RoomMeasurements parses the measures into the position's Main, Background or Contextual slot and
 * always sets the event again. The wait cursor is turned on before the task and off after it,
 * through the UI dispatcher.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class MeasurementsVM : ViewModelBase, ResourceDictionaries.Interface.INoiseStudioParent
    {
        IsolationMainVM _mainVM = null;
        public MeasurementsVM(IsolationMainVM mainVM, SourcePosition pos = null) : base()
        {
            _mainVM = mainVM;
            var misure = mainVM.CurrentProject?.GetAllMisure(null);
            // Each project measure becomes a RoomSoundSession. The spectre type falls back to
            // Octave when the project is not an IsolationProject or has no building. OldDownloaded
            // keeps the cloud session ids of measures already in the project, or an empty list
            // when there is no project.
            RoomMeasurements = new RoomMeasurementsVM(mainVM, null, this, null, misure?.Select(m => new RoomSoundSession(m)), (mainVM.CurrentProject as IsolationProject)?.Building?.SpectreType ?? SpectreType.Octave, false) { OldDownloaded = misure?.Select(m => m.Metadata.CloudSessionId) ?? new List<string>() };
            BuildingTree = mainVM.BuildingTree;
            // BuildingTree is the same object the main view model holds, so this points the shared
            // tree at this tab's session list.
            BuildingTree.RoomMeasurements = RoomMeasurements;
            _position = pos;
            if (pos != null)
            {
                // For example, partition "P1" and name "S1" give "<tab header> - P1 => S1".
                Title += " - " + pos.Partition + " => " + pos.Name;
                RoomMeasurements.SelectedPosizione = new SourcePositionView(pos);
            }
        }
        /// <summary>
        /// It starts signaled so that the first WaitOne in AssegnaMisure returns at once.
        /// </summary>
        private AutoResetEvent _misuraDownloadEvent = new AutoResetEvent(true);
        /// <summary>
        /// Lets only one assignment batch run at a time, because batches share the event and the
        /// download callback.
        /// </summary>
        private readonly object _lockAssegnaMisure = new object();
        public string BusyMessage { get; set; } = string.Empty;
        public ObservableCollection<Dl5> Dl5ToLoad { get; set; } = new ObservableCollection<Dl5>();

        public bool CanAccept => RoomMeasurements2.SelectedSessions.Count() > 0;

        private string _title = ResourceDictionaries.Utility.LoadString("MeasureTabHeader");
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public RoomMeasurementsVM RoomMeasurements { get; set; }
        public RoomMeasurementsVM RoomMeasurements2 => RoomMeasurements;
        public BuildingTreeVM BuildingTree { get; set; }
        public IsolationMainVM MainVM => _mainVM;
        public bool IsBusy { get; set; }
        /// <summary>
        /// The position is set only in the constructor, so without one both assign commands stay
        /// disabled and AssegnaCommand_Execute does nothing.
        /// </summary>
        public bool HasPositionSelected => _position != null;
        public bool IsPageMeasure { get; set; }
        RoomSoundSession _sessionOnDownload;
        SourcePosition _position;
        #region Commands

        #region AssegnaCommand

        RelayCommand _assegnaCommand;
        /// <summary>
        /// The command is created on first access and reused after that.
        /// </summary>
        public RelayCommand AssegnaCommand => _assegnaCommand ??= new RelayCommand((Object param) => AssegnaCommand_Execute(param), (Object param) => AssegnaCommand_CanExecute(param));

        private void AssegnaCommand_Execute(Object param)
        {
            if (_position != null)
            {
                // By default this takes selected sessions that have a measure type and are not yet
                // assigned. A collection passed as the parameter replaces it as it is, without
                // that filter.
                var selected = RoomMeasurements.SelectedSessions.Where(rss => rss.Type != MeasureType.None && !rss.IsSet);
                var selection = param as IEnumerable<RoomSoundSession>;
                if (selection != null)
                    selected = selection;
                AssegnaMisure(selected);
            }
        }

        private bool AssegnaCommand_CanExecute(Object param)
        {
            // This counts every selected session, including ones that Execute then filters out.
            return HasPositionSelected && RoomMeasurements.SelectedSessions.Count() > 0;
        }

        #endregion AssegnaCommand

        #region AssegnaAllCommand

        RelayCommand _assegnaAllCommand;
        public RelayCommand AssegnaAllCommand => _assegnaAllCommand ??= new RelayCommand((Object param) => AssegnaAllCommand_Execute(param), (Object param) => AssegnaAllCommand_CanExecute(param));

        private void AssegnaAllCommand_Execute(Object param)
        {
            // This takes every session in the filtered view, not only the selected ones.
            var selected = RoomMeasurements.FilteredSoundSessions.QueryableSourceCollection.Cast<RoomSoundSession>().Where(rss => rss.Type != MeasureType.None && !rss.IsSet);
            AssegnaMisure(selected);
        }

        private bool AssegnaAllCommand_CanExecute(Object param)
        {
            if (HasPositionSelected)
            {
                var hasSomethingToAssign = RoomMeasurements.FilteredSoundSessions.QueryableSourceCollection.Cast<RoomSoundSession>().Where(fss => !fss.IsSet && fss.Type != MeasureType.None);
                // True when at least one unassigned session with a measure type remains.
                return hasSomethingToAssign?.Count() > 0;
            }
            return false;
        }

        #endregion AssegnaAllCommand

        #region CheckInternalParameterCommand

        RelayCommand _checkInternalParameterCommand;
        public RelayCommand CheckInternalParameterCommand => _checkInternalParameterCommand ??= new RelayCommand((Object param) => CheckInternalParameterCommand_Execute(param), (Object param) => CheckInternalParameterCommand_CanExecute(param));

        private void CheckInternalParameterCommand_Execute(Object param)
        {
            // The session is ticked as its measures are (all, some, none), then CanAccept is read again.
            if (param is RoomSoundSession session)
                session.IsSelected = session.SoundMeasureCategory.All(smc => smc.IsSelected) ? true : session.SoundMeasureCategory.Any(smc => smc.IsSelected) ? null : false;
            OnPropertyChanged("CanAccept");
        }

        private bool CheckInternalParameterCommand_CanExecute(Object param)
        {
            // Always enabled.
            return true;
        }

        #endregion CheckInternalParameterCommand

        #endregion Commands

        private void AssegnaMisure(IEnumerable<RoomSoundSession> selected)
        {
            // An empty selection does nothing, not even the wait cursor.
            if (selected.Count() > 0)
            {
                // Invoke blocks until the UI thread has shown the wait cursor, so the cursor is on
                // before the downloads begin.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _mainVM.ComandiGrafici.WaitCursor(true);
                });

                Task.Run(() =>
                {
                    lock (_lockAssegnaMisure)
                    {
                        // Each batch starts with a new signaled event.
                        _misuraDownloadEvent = new AutoResetEvent(true);
                        foreach (var rss in selected)
                        {
                            // Waits until the previous session's callback, or the immediate Set
                            // below, has released the event. With sessions A, B and C, A passes at
                            // once, B waits for A's callback and C waits for B's.
                            _misuraDownloadEvent.WaitOne();
                            _sessionOnDownload = rss;
                            // The callback is set again on every pass, before each download
                            // starts.
                            RoomMeasurements.RoomMeasureDownloaded = RoomMeasureDownloaded;
                            // When DownloadRoomMeasure returns false, the event is set here so
                            // that the next pass does not wait on it.
                            if (!RoomMeasurements.DownloadRoomMeasure(rss))
                                _misuraDownloadEvent.Set();
                        }
                        // Waits for the last session's callback before leaving the lock and
                        // clearing the wait cursor.
                        _misuraDownloadEvent.WaitOne();
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _mainVM.ComandiGrafici.WaitCursor(false);
                    });
                });
            }
        }

        Object _lockRoomMeasureDownloaded = new object();
        /// <summary>
        /// The download callback. It runs under its own lock, and the event is always set in
        /// finally, so AssegnaMisure goes on even after an exception or an unmatched session.
        /// </summary>
        private void RoomMeasureDownloaded(string misuraId, string sessionId)
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                lock (_lockRoomMeasureDownloaded)
                {
                    // Both ids go through TempIdToSessionId before the session lookup and the
                    // parse.
                    var tempSessionId = NoiseStudioConnection.TempIdToSessionId(sessionId);
                    var tempMisuraId = NoiseStudioConnection.TempIdToSessionId(misuraId);
                    // The measures are filtered by the raw sessionId, while the session below is
                    // looked up by the converted id.
                    var misure = RoomMeasurements.Misurazioni.Where(pair => pair.Key != null && pair.Key == sessionId).ToDictionary(pair => pair.Key, pair => pair.Value);
                    var rss = RoomMeasurements.FilteredSoundSessions.QueryableSourceCollection.Cast<RoomSoundSession>().FirstOrDefault(s => s.Id == tempSessionId);
                    if (rss != null)
                    {
                        // Misura arrivata
                        if (_position != null)
                        {
                            // The position's Misure slots are used by index: 0 for Main, 1 for
                            // Background, 2 for Contextual. Type None parses nothing.
                            foreach (string key in misure.Keys)
                            {
                                switch (rss.Type)
                                {
                                    case MeasureType.Main:
                                        BuildingTree.ParsingMeasure(misure[key], _position.Misure[0], tempMisuraId);
                                        break;
                                    case MeasureType.Background:
                                        BuildingTree.ParsingMeasure(misure[key], _position.Misure[1], tempMisuraId);
                                        break;
                                    case MeasureType.Contextual:
                                        BuildingTree.ParsingMeasure(misure[key], _position.Misure[2], tempMisuraId);
                                        break;
                                    case MeasureType.None:
                                    default:
                                        break;
                                }
                            }
                            // Once IsSet is true, the session drops out of the assign filters and
                            // out of the AssegnaAll count.
                            rss.IsSelected = false;
                            rss.IsSet = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            finally
            {
                _misuraDownloadEvent.Set();
            }
            BaseLogged.log.Error("End");
        }
    }
}
