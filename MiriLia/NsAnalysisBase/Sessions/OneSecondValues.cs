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

        /// <summary>
        /// The label after L and the weighting, upper case ("LAFMAX", pond A: "FMAX"; "LEQ": "EQ"): the
        /// time constant (F, S, I) and eq, max or min, as OctaveMeasureDoc.SetLabel writes them.
        /// </summary>
        private string Simbolo()
        {
            string s = (label ?? string.Empty).ToUpperInvariant().TrimStart('L');
            return !string.IsNullOrEmpty(pond) && s.StartsWith(pond.ToUpperInvariant()) ? s[pond.Length..] : s;
        }

        /// <summary>The time integration as the measures hold it: FAST, SLOW, IMPULSE, or LIN (equivalent level, or none).</summary>
        public string Integrazione()
        {
            string s = Simbolo();
            return s.Contains("EQ") ? "LIN" : s.StartsWith('F') ? "FAST" : s.StartsWith('S') ? "SLOW" : s.StartsWith('I') ? "IMPULSE" : "LIN";
        }

        /// <summary>MAX or MIN for a maximum or minimum level, AVG for an equivalent one when media, otherwise INST (the level of each period).</summary>
        public string Tipo(bool media) =>
            Simbolo().EndsWith("MAX") ? "MAX" : Simbolo().EndsWith("MIN") ? "MIN" : media && Simbolo().Contains("EQ") ? "AVG" : "INST";
    }
}
