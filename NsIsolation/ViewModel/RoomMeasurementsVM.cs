using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries.Interface;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    /// <summary>
    /// The cloud sessions of the building's measurements: those that fit the building's spectrum,
    /// the role and position the user gives each one, and their download onto the positions.
    /// </summary>
    public class RoomMeasurementsVM : NoiseStudioVM
    {
        private readonly Room _room;
        private readonly SpectreType _spectreType;
        private SourcePositionView _selectedPosizione;
        private QueryableCollectionView _filteredSoundSessions = new QueryableCollectionView(new List<RoomSoundSession>());

        public RoomMeasurementsVM() { }

        /// <summary>The sessions for a room of the building wizard.</summary>
        public RoomMeasurementsVM(IsolationMainVM mainVM, Room room, BuildingSettingsVM bsVM)
            : this(mainVM, room, bsVM, null, null, bsVM.SpectreType?.Id ?? SpectreType.Ip, true)
        {
        }

        /// <summary>
        /// The sessions of the workspaces (read from the cloud when none are given); sessions, when
        /// given, are the rows offered until the sessions of a workspace are read.
        /// </summary>
        public RoomMeasurementsVM(IsolationMainVM mainVM, Room room, INoiseStudioParent parent, IEnumerable<NsWorkspace> workspaces,
            IEnumerable<RoomSoundSession> sessions, SpectreType spectreType, bool download)
            : base(mainVM, false, parent, workspaces)
        {
            _room = room;
            _spectreType = spectreType;
            var date = sessions?.ToList() ?? new List<RoomSoundSession>();
            SetRighe(date);
            // The sessions of a workspace read from the cloud come before those given that they don't hold.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SoundSessions))
                {
                    var cloud = (SoundSessions ?? new()).Where(Compatibile).Select(ss => new RoomSoundSession(ss)).ToList();
                    SetRighe(cloud.Concat(date.Where(r => cloud.All(c => c.Id != r.Id))));
                }
            };
        }

        public QueryableCollectionView FilteredSoundSessions { get => _filteredSoundSessions; private set { _filteredSoundSessions = value; OnPropertyChanged(nameof(FilteredSoundSessions)); } }

        /// <summary>The sessions ticked, wholly or in part.</summary>
        public IEnumerable<RoomSoundSession> SelectedSessions =>
            FilteredSoundSessions.QueryableSourceCollection.Cast<RoomSoundSession>().Where(rss => rss.IsSelected != false);

        /// <summary>Cloud session ids of the measurements already in the project.</summary>
        public IEnumerable<string> OldDownloaded { get; set; } = Enumerable.Empty<string>();

        /// <summary>The source positions of the room.</summary>
        public IEnumerable<SourcePosition> Posizioni => _room?.Partitions.SelectMany(p => p.Posizioni) ?? Enumerable.Empty<SourcePosition>();

        public SourcePositionView SelectedPosizione { get => _selectedPosizione; set { _selectedPosizione = value; OnPropertyChanged(nameof(SelectedPosizione)); PosizioniChanged?.Invoke(); } }

        /// <summary>Set by the window: refreshes the positions shown.</summary>
        public Action PosizioniChanged { get; set; }

        /// <summary>Set by the window: the part of a session to download, chosen by the user.</summary>
        public Func<NoiseStudioVM, NsSoundSession, DownloadFilter> GetDownloadFilter2 { get; set; }

        /// <summary>Told (measure id, session id) when a measure of a session is downloaded.</summary>
        public Action<string, string> RoomMeasureDownloaded { get; set; }

        public new virtual bool CanAccept => SelectedSessions.Any() || Misurazioni.Count > 0;

        /// <summary>
        /// Starts the download of a session with the role and position it was given (the session of
        /// the row when no workspace's sessions are read); false when it cannot start.
        /// </summary>
        public bool DownloadRoomMeasure(RoomSoundSession rss)
        {
            var session = SoundSessions?.FirstOrDefault(s => s.Internal.id == rss.Id) ?? rss.Session;
            if (session == null)
                return false;
            // The measure downloaded (one per download, as DownloadPageVM does): the one ticked, else
            // the session's spectrum of the building's kind.
            SelectedMeasure = rss.SoundMeasureCategory.FirstOrDefault(c => c.IsSelected)
                ?? session.SoundMeasureCategory.FirstOrDefault(c => c.Internal?.kind == (_spectreType == SpectreType.Third_Octave ? "SoundTimeThirdOctaveMeasure" : "SoundTimeOctaveMeasure"));
            _filter = GetDownloadFilter2?.Invoke(this, session) ?? new DownloadFilter(session);
            SelectedWorkSpace = Workspaces.FirstOrDefault(w => w.Id == session.WorkspaceId);
            return DownloadMisura(session, -1, false, rss.Type, rss.SourcePosition);
        }

        /// <summary>The sessions downloaded, by the source position they were taken at, then by name.</summary>
        public Dictionary<string, Dictionary<string, Dl5>> GetMisurazioni() =>
            Misurazioni.Values.GroupBy(d => d.SourcePosition ?? string.Empty)
                .ToDictionary(g => g.Key, g => g.GroupBy(d => d.name).ToDictionary(n => n.Key, n => n.First()));

        protected override void MeasureDownloaded(DateTime measureEnd, DateTime dateEnd, int categoryIndex, string misuraId, string sessionId)
        {
            base.MeasureDownloaded(measureEnd, dateEnd, categoryIndex, misuraId, sessionId);
            RoomMeasureDownloaded?.Invoke(misuraId, sessionId);
        }

        private void SetRighe(IEnumerable<RoomSoundSession> righe)
        {
            var lista = righe.ToList();
            foreach (var rss in lista.Where(r => OldDownloaded.Contains(r.Id)))
                rss.IsSet = true;
            FilteredSoundSessions = new QueryableCollectionView(lista);
        }

        /// <summary>A session fits when it holds spectra of the building's kind (octave, third-octave, either for the others).</summary>
        private bool Compatibile(NsSoundSession session) => _spectreType switch
        {
            SpectreType.Octave => session.Internal.timeOctaveMeasures.Count > 0,
            SpectreType.Third_Octave => session.Internal.timeThirdOctaveMeasures.Count > 0,
            _ => session.Internal.timeOctaveMeasures.Count > 0 || session.Internal.timeThirdOctaveMeasures.Count > 0,
        };
    }
}
