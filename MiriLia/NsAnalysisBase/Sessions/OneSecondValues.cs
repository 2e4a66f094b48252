using System.Collections.Generic;

// What DownloadMisura's decoder turns each slice into: the MessagePack values of a measure, read
// as JSON records (one per second), and the measure's configuration.
namespace MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond
{
    public class OneSecondValue
    {
        /// <summary>Unix time, seconds.</summary>
        public long timestamp { get; set; }
    }
}

namespace MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond.TimeAnalysis
{
    /// <summary>Broadband levels of one second, by measure id.</summary>
    public class TimeAnalysisValue : OneSecondValue
    {
        public Dictionary<string, double?> data { get; set; } = new Dictionary<string, double?>();
    }
}

namespace MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond.FrequencyAnalysis
{
    /// <summary>Band levels of one second, by measure id.</summary>
    public class FrequencyAnalysisValue : OneSecondValue
    {
        public Dictionary<string, double[]> data { get; set; } = new Dictionary<string, double[]>();
    }
}

namespace MiriLia.NsAnalysisBase.Sessions.Noise.StandardAnalysis
{
    public class StandardAnalysisConfig
    {
        public string measureId { get; set; }
        public string label { get; set; }
        public string pond { get; set; }
        public double period { get; set; }
        public string unitOfMeasure { get; set; }
    }
}
