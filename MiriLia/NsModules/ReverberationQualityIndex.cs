/*
 * Runs quality checks on a measured reverberation decay within one frequency band. Each check
 * returns a ReverberationQualityIndexResult holding the computed value, a pass flag against a
 * limit, and a kind tag. BT and SD both call B to turn the band centre into a bandwidth. All
 * limits and coefficients are settable properties, so callers can change them before running a
 * check, and no other state carries over between calls.
 */
using System;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsUtility;

namespace MiriLia.NsModules
{
    public class ReverberationQualityIndex : BaseLogged, IReverberationQualityIndex
    {
        public double SdT20Coefficiente1 { get; set; } = 0.88;


        public double SdT30Coefficiente1 { get; set; } = 0.55;


        public double SdT20Coefficiente2 { get; set; } = 1.9;


        public double SdT30Coefficiente2 { get; set; } = 1.52;


        public double LimiteMinBT { get; set; } = 16;


        public double LimiteMinBkMax { get; set; } = 45;


        public double LimiteMinBkT20 { get; set; } = 35;


        public double LimiteMinCorr { get; set; } = 0.95;


        public double LimiteMaxCurv { get; set; } = 0.1;


        public double BandWidthCoefficiente { get; set; } = 0.71;


        public double ThirdBandWidthCoefficciente { get; set; } = 0.23;


        public double LimitMaxSD { get; set; } = 0.1;


        public double LimitMaxNL { get; set; } = 0.01;  // < 1%

        /// <summary>
        /// Bandwidth times T60. For example, a 1000 Hz octave gives B of 710, and at 0.5 s the
        /// value is 355, which passes. A value of exactly 16 fails because the comparison is
        /// strict.
        /// </summary>
        public ReverberationQualityIndexResult BT(double band, bool isThird, double T60)
        {
            var B = this.B(band, isThird);
            var result = B * T60;

            return new ReverberationQualityIndexResult(result, result > LimiteMinBT, ReverberationQualityIndexEnum.BT);
        }

        /// <summary>
        /// Peak minus background. A difference of exactly 45 fails. Both BK methods use the same BK
        /// tag, so a result does not show which of the two produced it.
        /// </summary>
        public ReverberationQualityIndexResult BKMax(double max, double fondo)
        {
            return new ReverberationQualityIndexResult(max - fondo, (max - fondo) > LimiteMinBkMax, ReverberationQualityIndexEnum.BK);
        }

        /// <summary>
        /// Same subtraction as BKMax but with its own lower limit of 35, also compared strictly.
        /// </summary>
        public ReverberationQualityIndexResult BKT20(double t20, double fondo)
        {
            
            return new ReverberationQualityIndexResult(t20 - fondo, (t20 - fondo ) > LimiteMinBkT20, ReverberationQualityIndexEnum.BK);
        }

        public ReverberationQualityIndexResult Co(double co)
        {
            // The sign is dropped, so a correlation of -0.96 passes just like 0.96. Exactly 0.95
            // passes because the check uses >=.
            var result = Math.Abs(co);

            return new ReverberationQualityIndexResult(result, result >= LimiteMinCorr, ReverberationQualityIndexEnum.Co);
        }

        public ReverberationQualityIndexResult Cu(double T20, double T30)
        {
            // This failing zero result is returned when either time is zero or negative, which
            // also prevents dividing by a zero T20.
            var result = new ReverberationQualityIndexResult(0, false, ReverberationQualityIndexEnum.Cu);

            if (T20 > 0 && T30 > 0)
            {
                // Curvature in percent. T20 of 1.0 and T30 of 1.05 give 5, which is under the
                // limit of 10 (LimiteMaxCurv * 100). Values at or below -0.5 fail.
                var cu = 100 * (T30 / T20 - 1);
                result = new ReverberationQualityIndexResult(cu, cu < (LimiteMaxCurv * 100) && cu > -0.5, ReverberationQualityIndexEnum.Cu);
            }

            return result;
        }

        public ReverberationQualityIndexResult SDT20(double T20, double band, bool isThird, int decayCount = 1, int posCount = 1)
        {
            // SDT20 and SDT30 differ only in the coefficient pair they pass to SD, and both tag
            // the result as SD.
            return SD(T20, band, isThird, decayCount, posCount, SdT20Coefficiente1, SdT20Coefficiente2, ReverberationQualityIndexEnum.SD);
        }

        public ReverberationQualityIndexResult SDT30(double T30, double band, bool isThird, int decayCount = 1, int posCount = 1)
        {
            return SD(T30, band, isThird, decayCount, posCount, SdT30Coefficiente1, SdT30Coefficiente2, ReverberationQualityIndexEnum.SD);
        }

        public ReverberationQualityIndexResult NL(double co)
        {
            var corrNL = Math.Abs(co);
            // Non-linearity in per mille, 1000·(1 − r²): correlation 0.9975 gives about 5, which passes
            // under 10 (LimitMaxNL * 1000).
            var NL = 1000 * (1 - corrNL * corrNL);

            // NL can only be negative when the absolute correlation exceeds 1, and such input
            // fails.
            return new ReverberationQualityIndexResult(NL, NL < (LimitMaxNL * 1000) && NL >= 0, ReverberationQualityIndexEnum.NL);
        }

        public ReverberationQualityIndexResult SD(double T, double band, bool isThird, int decayCount, int posCount, double coefficiente1, double coefficiente2, ReverberationQualityIndexEnum index)
        {
            double B = this.B(band, isThird);

            // Standard deviation estimate: coefficiente1 * T * sqrt((1 + coefficiente2 / decayCount) /
            // (posCount * B * T)). Zero decayCount, posCount, B or T divides by zero and gives
            // infinity or NaN, which fails the check.
            var result = coefficiente1 * T * Math.Sqrt((1 + coefficiente2 / decayCount) / (posCount * B * T));

            // Result is in seconds, so LimitMaxSD 0.1 allows results below 0.1 s; a result of
            // exactly zero fails.
            return new ReverberationQualityIndexResult(result, result < LimitMaxSD && result > 0, index);
        }


        /// <summary>
        /// Octave bands use 0.71 times the centre and third-octave bands use 0.23 times the centre,
        /// so a 1000 Hz third-octave gives 230.
        /// </summary>
        public double B(double band, bool isThird)
        {
            if (!isThird)
            {
                return BandWidthCoefficiente * band;
            }
            else
            {
                return ThirdBandWidthCoefficciente * band;
            }
        }
    }
}
