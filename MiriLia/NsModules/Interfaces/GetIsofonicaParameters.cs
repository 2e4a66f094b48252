/*
 * Holds five read-only inputs, set once by the constructor: bands, picco, band, per-band
 * LpParameters and a PhonLevelNormative.
 */
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Interfaces
{
    public class GetIsofonicaParameters
    {
        /// <summary>
        /// The list and dictionary are stored as references, so later changes by the caller show
        /// through.
        /// </summary>
        public GetIsofonicaParameters(List<double> bands, double picco, double band, Dictionary<double, LpParameters> lpParameters, PhonLevelNormative normativa)
        {
            this.bands = bands;
            this.picco = picco;
            this.band = band;
            this.lpParameters = lpParameters;
            this.normativa = normativa;
        }

        public List<double> bands { get; }
        public double picco { get; }
        public double band { get; }
        public Dictionary<double, LpParameters> lpParameters { get; }
        public PhonLevelNormative normativa { get; }
    }
}
