namespace MiriLia.NsUtility
{
    /// <summary>The part of a sound session to download: from DateStart to DateEnd, in the time zone TimeZone.</summary>
    public class DownloadFilter
    {
        /// <summary>The whole session, in its own time zone.</summary>
        public DownloadFilter(NsSoundSession session)
        {
            DateStart = session.MinTimestampZone;
            DateEnd = session.MaxTimestampZone;
            TimeZone = session.Internal.timezone;
        }

        public DateTime DateStart { get; set; }

        public DateTime DateEnd { get; set; }

        public string TimeZone { get; set; }
    }
}
