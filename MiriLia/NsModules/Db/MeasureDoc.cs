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
        /// <summary>Name of the measured series (e.g. LAeq).</summary>
        public string parameter { get; set; }
        /// <summary>Frequency weighting: Z, A or C.</summary>
        public string ponderation { get; set; }
        /// <summary>Sampling period in milliseconds.</summary>
        public double period { get; set; }
        /// <summary>Metadata as downloaded: its id names the document when Id is not set.</summary>
        public MeasureDocMetadata metadata { get; set; }
        /// <summary>The project document the measurement came in; set when the project is loaded.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public Document Document { get; set; }
        /// <summary>Where a measure downloaded from the cloud comes from.</summary>
        public string CloudMeasureId { get; set; }
        public string CloudSessionId { get; set; }
        public string CloudWorkspace { get; set; }
        public string CloudLabel { get; set; }
    }

    public class MeasureDocMetadata
    {
        public string id { get; set; }
    }
}
