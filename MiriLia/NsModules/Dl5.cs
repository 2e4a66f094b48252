using System;
using System.Collections.Generic;
using MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond.FrequencyAnalysis;
using MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond.TimeAnalysis;
using MiriLia.NsAnalysisBase.Sessions.Noise.StandardAnalysis;
using MiriLia.NsModules.Db;

namespace MiriLia.NsModules
{
    /// <summary>
    /// One sound session of an instrument, as a .dl5 file holds it (JSON of this object) and as the
    /// cloud download assembles it. Timestamps of the values are Unix seconds (UTC).
    /// </summary>
    public class Dl5
    {
        public string id { get; set; }
        public string name { get; set; }
        public string timezone { get; set; }
        public string WorkspaceId { get; set; }
        public DateTime createdAt { get; set; }
        public DateTime minTimestamp { get; set; }
        public DateTime maxTimestamp { get; set; }
        public Singlemeasures singleMeasures { get; set; }
        public Singlemeasures globalMeasures { get; set; }
        public Singlemeasures reportMeasures { get; set; }
        public Singlemeasures Events { get; set; }
        public OctaveMeasures octaveMeasures { get; set; }
        public OctaveMeasures thirdOctaveMeasures { get; set; }
        public List<Dl5SoundTimeSerie> SoundTimeSeries { get; set; } = new List<Dl5SoundTimeSerie>();
        public List<SoundSessionAttachment> Attachments { get; set; } = new List<SoundSessionAttachment>();
    }

    public class Singlemeasures
    {
        public SingleMeasureConfig[] config { get; set; } = new SingleMeasureConfig[0];
        public SingleMeasureValue[] values { get; set; } = new SingleMeasureValue[0];
    }

    public class SingleMeasureConfig : StandardAnalysisConfig { }

    public class SingleMeasureValue : TimeAnalysisValue { }

    public class OctaveMeasures
    {
        public OctaveMeasureConfig[] config { get; set; } = new OctaveMeasureConfig[0];
        public OctaveMeasureValue[] values { get; set; } = new OctaveMeasureValue[0];
    }

    public class OctaveMeasureConfig : StandardAnalysisConfig
    {
        /// <summary>Band centre frequencies, Hz.</summary>
        public double[] bands { get; set; } = new double[0];
        public string CloudMeasureId { get; set; }
    }

    public class OctaveMeasureValue : FrequencyAnalysisValue { }

    /// <summary>A named series of time intervals of the session (e.g. its audio recordings).</summary>
    public class Dl5SoundTimeSerie
    {
        public string id { get; set; }
        public string name { get; set; }
        public List<Dl5SoundTimeSerieValue> values { get; set; } = new List<Dl5SoundTimeSerieValue>();
    }

    public class Dl5SoundTimeSerieValue
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public List<Dl5SoundTimeSerieValueAttachment> attachments { get; set; } = new List<Dl5SoundTimeSerieValueAttachment>();
    }

    public class Dl5SoundTimeSerieValueAttachment
    {
        public string name { get; set; }
        public string url { get; set; }
        public byte[] attachment { get; set; }
        public SoundSessionAttachmentMetadata metadata { get; set; }
    }
}
