using MiriLia.NsUtility;

namespace MiriLia.NsModules.Interfaces
{
    /// <summary>
    /// Survey search (ISO 1996-2): a band is a tone when it exceeds both neighbours by the
    /// threshold of its frequency range.
    /// </summary>
    public class RicercaTonaliSurveyParameters
    {
        public TimeHistory spettro { get; set; }
        public List<double> bands { get; set; }
        public Intervallo<double> lowFrequency { get; set; }
        public Intervallo<double> mediumFrequency { get; set; }
        public Intervallo<double> highFrequency { get; set; }
        public double lowFrequencyThreshold { get; set; }
        public double mediumFrequencyThreshold { get; set; }
        public double highFrequencyThreshold { get; set; }
        public string documentId { get; set; }
    }
}
