namespace MiriLia.NsModules.Db
{
    /// <summary>
    /// Metadata of one stored measurement.
    /// </summary>
    public class MeasureDoc
    {
        public string Id { get; set; }
        public string measureId { get; set; }
        public string name { get; set; }
        /// <summary>Sampling period, ms.</summary>
        public double period { get; set; }
        /// <summary>Where a measure downloaded from the cloud comes from.</summary>
        public string CloudMeasureId { get; set; }
        public string CloudSessionId { get; set; }
        public string CloudWorkspace { get; set; }
        public string CloudLabel { get; set; }
    }
}
