using MiriLia.NsModules.Model.GraphQLCodeGen.Types;
using MiriLia.NsModules.ResourceDictionaries.Interface;

namespace MiriLia.NsUtility
{
    /// <summary>
    /// A sound session of a cloud workspace as the download lists show it: its measures (single
    /// values, octave and third-octave spectra) and the span they cover, in the session's time zone.
    /// </summary>
    public class NsSoundSession : ViewModelBase
    {
        private bool _downloadEnable = true;

        public NsSoundSession(SoundSession session, string workspaceId)
        {
            Internal = session;
            WorkspaceId = workspaceId;
            var misure = session.timeSingleMeasures.Concat(session.timeOctaveMeasures).Concat(session.timeThirdOctaveMeasures).ToList();
            SoundMeasureCategory = misure.Select(m => new NsSoundMeasureCategory(m, workspaceId)).ToList();
            if (misure.Count > 0)
            {
                MinTimestampZone = InZona(misure.Min(m => m.minTimestamp));
                MaxTimestampZone = InZona(misure.Max(m => m.maxTimestamp));
            }
        }

        public SoundSession Internal { get; }

        public string WorkspaceId { get; }

        public List<NsSoundMeasureCategory> SoundMeasureCategory { get; }

        /// <summary>The first instant of the measures, in the session's time zone.</summary>
        public DateTime MinTimestampZone { get; }

        /// <summary>The last instant of the measures, in the session's time zone.</summary>
        public DateTime MaxTimestampZone { get; }

        /// <summary>False once the session's download has started, so it is not queued twice.</summary>
        public bool DownloadEnable { get => _downloadEnable; set { _downloadEnable = value; OnPropertyChanged(nameof(DownloadEnable)); } }

        private DateTime InZona(DateTime utc) =>
            string.IsNullOrEmpty(Internal.timezone) ? utc : TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(Internal.timezone));
    }
}
