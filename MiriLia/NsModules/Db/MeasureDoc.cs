namespace MiriLia.NsModules.Db
{
    /// <summary>
    /// Metadata of one stored measurement.
    /// </summary>
    public class MeasureDoc
    {
        public MeasureDoc() { }

        /// <summary>A copy of the metadata of src (its MeasureDoc part).</summary>
        public MeasureDoc(MeasureDoc src)
        {
            Id = src.Id;
            measureId = src.measureId;
            name = src.name;
            parameter = src.parameter;
            ponderation = src.ponderation;
            period = src.period;
            metadata = src.metadata;
            Document = src.Document;
            CloudMeasureId = src.CloudMeasureId;
            CloudSessionId = src.CloudSessionId;
            CloudWorkspace = src.CloudWorkspace;
            CloudLabel = src.CloudLabel;
            unitOfMeasure = src.unitOfMeasure;
            integration = src.integration;
            type = src.type;
            classe = src.classe;
            format = src.format;
        }

        /// <summary>Unit of the values, e.g. dB.</summary>
        public string unitOfMeasure { get; set; }
        /// <summary>Time integration: FAST, SLOW, IMPULSE or LEQ.</summary>
        public string integration { get; set; }
        public string type { get; set; }
        /// <summary>Class of the instrument (IEC 61672).</summary>
        public string classe { get; set; }
        public string format { get; set; }

        /// <summary>True for an equivalent level (LAeq, LAEQ, LCeq...): its parameter names one, in either case.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsLeq => parameter?.Contains("eq", StringComparison.OrdinalIgnoreCase) == true;
        /// <summary>True for a level with FAST or SLOW time integration.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsFast => string.Equals(integration, "FAST", StringComparison.OrdinalIgnoreCase);
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSlow => string.Equals(integration, "SLOW", StringComparison.OrdinalIgnoreCase);

        /// <summary>The name the measurement is shown by: its name (or parameter), with the measure id when conMisura.</summary>
        public virtual string Label(bool conMisura = false) => conMisura ? $"{name ?? parameter} {measureId}".Trim() : name ?? parameter;

        /// <summary>The name the reverberation tables show the measurement by: its label and its measure.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Label2 => Label(true);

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
