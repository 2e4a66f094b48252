using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond.FrequencyAnalysis;
using MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond.TimeAnalysis;
using MiriLia.NsAnalysisBase.Sessions.Noise.StandardAnalysis;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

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
        /// <summary>Role of the measurements and source position, as the download was asked for.</summary>
        public MeasureType MeasureType { get; set; }
        public string SourcePosition { get; set; }
        public Singlemeasures singleMeasures { get; set; }
        public Singlemeasures globalMeasures { get; set; }
        public Singlemeasures reportMeasures { get; set; }
        public Singlemeasures Events { get; set; }
        public OctaveMeasures octaveMeasures { get; set; }
        public OctaveMeasures thirdOctaveMeasures { get; set; }
        public List<Dl5SoundTimeSerie> SoundTimeSeries { get; set; } = new List<Dl5SoundTimeSerie>();
        public List<SoundSessionAttachment> Attachments { get; set; } = new List<SoundSessionAttachment>();

        /// <summary>The octave and third-octave measures of the session as measurement documents.</summary>
        public List<OctaveMeasureDoc> GetOctaveMeasureDocs()
        {
            return new[] { octaveMeasures, thirdOctaveMeasures }.Where(m => m != null).SelectMany(m => m.config, (m, c) => new OctaveMeasureDoc
                {
                    Id = c.measureId,
                    measureId = c.measureId,
                    name = c.label,
                    period = c.period,
                    ponderation = c.pond,
                    unitOfMeasure = c.unitOfMeasure,
                    integration = c.Integrazione(),
                    type = c.Tipo(false),
                    // A decay (sampled faster than once a second, NoiseStudioConnection.GetMeasureType) is never an average.
                    spectreType = c.Tipo(c.period >= 1000),
                    Third = m == thirdOctaveMeasures,
                    bands = c.bands.ToList(),
                    CloudMeasureId = c.CloudMeasureId,
                    CloudSessionId = id,
                    CloudWorkspace = WorkspaceId,
                    CloudLabel = c.measureId
                }).ToList();
        }

        /// <summary>
        /// The values of a measure (the first one with that id) in the session's time zone: one row a
        /// timestamp, one column a band (one column for a single measure). Null when no measure has the id.
        /// </summary>
        public TimeHistory GetTimeHistory(string measureId)
        {
            var single = singleMeasures?.config.FirstOrDefault(c => c.measureId == measureId);
            if (single != null)
            {
                var values = singleMeasures.values.Where(v => v.data.ContainsKey(measureId)).ToList();
                return ToTimeHistory(single, values.Select(v => v.timestamp), values.Select(v => new[] { v.data[measureId] ?? double.NaN }));
            }
            var octave = new[] { octaveMeasures, thirdOctaveMeasures }.FirstOrDefault(m => m != null && m.config.Any(c => c.measureId == measureId));
            if (octave == null)
                return null;
            var bandValues = octave.values.Where(v => v.data.ContainsKey(measureId)).ToList();
            return ToTimeHistory(octave.config.First(c => c.measureId == measureId), bandValues.Select(v => v.timestamp), bandValues.Select(v => v.data[measureId]));
        }

        private TimeHistory ToTimeHistory(StandardAnalysisConfig config, IEnumerable<long> timestamps, IEnumerable<double[]> values)
        {
            return new TimeHistory
            {
                Name = config.measureId,
                Period = config.period,
                Timestamps = timestamps.Select(t => t.UnixTimeStampToDateTime(timezone)).ToArray(),
                Values = values.ToArray()
            };
        }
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
