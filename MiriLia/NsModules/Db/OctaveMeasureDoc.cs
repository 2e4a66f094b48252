namespace MiriLia.NsModules.Db
{
    /// <summary>
    /// Metadata of a measurement per frequency band.
    /// </summary>
    public class OctaveMeasureDoc : MeasureDoc
    {
        public List<double> bands { get; set; } = new List<double>();
        /// <summary>True for a third-octave spectrum, false for an octave one.</summary>
        public bool Third { get; set; }
        /// <summary>"AVG" for an averaged spectrum; otherwise the spectrum is a time history.</summary>
        public string spectreType { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public bool IsAverage => spectreType == "AVG";
        /// <summary>Only a spectrum recorded in time can hold a decay.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool CouldBeReverberation => !IsAverage;

        /// <summary>
        /// Nominal third-octave centre frequencies (IEC 61260-1), 6.3 Hz to 20 kHz.
        /// </summary>
        public static double[] GetThirdBands()
        {
            return
            [
                6.3, 8, 10, 12.5, 16, 20, 25, 31.5, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500,
                630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000, 20000
            ];
        }

        /// <summary>Weighting of the extra column (an overall level) that follows the bands, e.g. "A".</summary>
        public string auxiliaryPond { get; set; }
        /// <summary>True for a narrow-band (FFT) spectrum, whose frequency axis is linear.</summary>
        public bool IsFFT { get; set; }
    }
}
