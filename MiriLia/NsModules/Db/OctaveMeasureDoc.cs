using MiriLia.NsUtility;

namespace MiriLia.NsModules.Db
{
    /// <summary>
    /// Metadata of a measurement per frequency band.
    /// </summary>
    public class OctaveMeasureDoc : MeasureDoc
    {
        public OctaveMeasureDoc() { }

        /// <summary>A copy of the metadata of src (the lists are shared).</summary>
        public OctaveMeasureDoc(OctaveMeasureDoc src) : base(src)
        {
            LabelSpettro = src.LabelSpettro;
            spectreAverageType = src.spectreAverageType;
            spectreAverageWeight = src.spectreAverageWeight;
            bands = src.bands;
            Intervalli = src.Intervalli;
            SorgenteId = src.SorgenteId;
            Third = src.Third;
            spectreType = src.spectreType;
            Active = src.Active;
            auxiliaryPond = src.auxiliaryPond;
            IsFFT = src.IsFFT;
            IntervalloMisura = src.IntervalloMisura;
            MainMeasureId = src.MainMeasureId;
            UseAllTimeStamps = src.UseAllTimeStamps;
            ValoreDiSpicco = src.ValoreDiSpicco;
        }

        /// <summary>A spectrum entered by hand: its label, weighting, period (ms), kind (INST, AVG, MAX, MIN), time constant and bands.</summary>
        public OctaveMeasureDoc(string label, string ponderation, double period, string spectreAverageType, string spectreAverageWeight, List<double> bands, string name)
        {
            Id = Guid.NewGuid().ToString();
            measureId = Id;
            LabelSpettro = label;
            this.ponderation = ponderation;
            this.period = period;
            this.spectreAverageType = spectreAverageType;
            spectreType = spectreAverageType;
            this.spectreAverageWeight = spectreAverageWeight;
            this.bands = bands;
            Third = bands.Count > 8;
            this.name = name;
        }

        /// <summary>The symbol of the spectrum, e.g. LZFmax 1/3 (stored as Label: the first commit calls Label() as a method).</summary>
        [Newtonsoft.Json.JsonProperty("Label")]
        public string LabelSpettro { get; set; }

        /// <summary>The symbol of the spectrum (or its name), with the measure id when conMisura.</summary>
        public override string Label(bool conMisura = false) => conMisura ? $"{LabelSpettro ?? name} {measureId}".Trim() : LabelSpettro ?? name;

        /// <summary>The name of one band of the spectrum, e.g. "LZFmax 1/3 125 Hz".</summary>
        public string GetLabel(string band) => $"{Label()} {band} Hz";
        /// <summary>INST, AVG, MAX or MIN.</summary>
        public string spectreAverageType { get; set; }
        /// <summary>Time constant: LIN, FAST or SLOW.</summary>
        public string spectreAverageWeight { get; set; }

        /// <summary>
        /// The symbol of a spectrum (IEC 61672): L, the weighting, the time constant (F, S; none for
        /// LIN or an average), eq for an average, max/min, then 1/3 or 1/1 for the band width.
        /// </summary>
        public static string SetLabel(string ponderation, bool third, string spectreAverageWeight, string spectreAverageType)
        {
            string costante = spectreAverageType == "AVG" ? string.Empty : spectreAverageWeight switch { "FAST" => "F", "SLOW" => "S", _ => string.Empty };
            string tipo = spectreAverageType switch { "AVG" => "eq", "MAX" => "max", "MIN" => "min", _ => string.Empty };
            return $"L{ponderation}{costante}{tipo} {(third ? "1/3" : "1/1")}";
        }

        public List<double> bands { get; set; } = new List<double>();
        /// <summary>The intervals of the spectrum that are shown (the whole series when it has none).</summary>
        public List<IntervalloDateTime> Intervalli { get; set; }
        /// <summary>Id of the source whose intervals the spectrum was computed on (empty for the whole measurement).</summary>
        public string SorgenteId { get; set; }
        /// <summary>A moving-minimum spectrum series: the length of its moving window.</summary>
        public TimeSpan? IntervalloMisura { get; set; }
        /// <summary>A moving-minimum spectrum series: the id of the measurement it was computed from.</summary>
        public string MainMeasureId { get; set; }
        /// <summary>A moving-minimum spectrum series: true when computed on every time stamp, not only on the intervals.</summary>
        public bool UseAllTimeStamps { get; set; }
        /// <summary>A moving-minimum spectrum series: the prominence (dB) its tonal components were filtered with.</summary>
        public int ValoreDiSpicco { get; set; }

        /// <summary>True when both are moving-minimum spectrum series computed with the same settings from the same measurement and source.</summary>
        public bool CompareSpettroMinimi(OctaveMeasureDoc altro) =>
            measureId == TimeSerie.NAME_SERIE_MINIMALSPECTRE && altro.measureId == TimeSerie.NAME_SERIE_MINIMALSPECTRE &&
            MainMeasureId == altro.MainMeasureId && UseAllTimeStamps == altro.UseAllTimeStamps &&
            IntervalloMisura == altro.IntervalloMisura && (SorgenteId ?? string.Empty) == (altro.SorgenteId ?? string.Empty) &&
            ValoreDiSpicco == altro.ValoreDiSpicco;
        /// <summary>True for a third-octave spectrum, false for an octave one.</summary>
        public bool Third { get; set; }
        /// <summary>"AVG" for an averaged spectrum; otherwise the spectrum is a time history.</summary>
        public string spectreType { get; set; }
        /// <summary>False when the measurement is left out of the analyses of its element.</summary>
        public bool Active { get; set; } = true;
        /// <summary>How the decays of the recording were obtained (that of its last band).</summary>
        public DecayType DecayType { get; set; } = DecayType.Unknown;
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
