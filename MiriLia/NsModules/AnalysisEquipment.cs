using System;
using System.Collections.Generic;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsAnalysisBase.Interfaces;
using MiriLia.NsAnalysisBase.Types;
using MiriLia.NsAnalysisBase.Query;
using MiriLia.NsAnalysisBase.Index;
using MiriLia.NsUtility;
using MiriLia.NsAnalysisBase.Utility;
using MiriLia.NsAnalysisBase.FilterConditions;
using log4net.Plugin;
using MiriLia.NsModules;
using MathNet.Numerics;

namespace MiriLia.NsModules
{
    /// <summary>
    /// Analysis Equipment - insulation - ita
    /// - v2.0 27/05/2025
    /// Initial version
    /// - v2.1 20/05/2025
    /// CEC5 - Aggiunta L assoluti misurati anche indici di norma
    /// </summary>
    public class AnalysisEquipment : IAnalysisEquipment
    {
        /// <summary>
        /// True is you want the engineering method of measure
        /// False is you want the survay method of measure
        /// </summary>
        public bool EngineeringMethod { get; set; }

        /// <summary>
        /// LAeqMax over time [dB]
        /// Maximum peak RMS value, slow filter
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <returns></returns>
        public double LAeqmax(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo)
        {
            // Fast, slow and eq variants of one weighting give identical results, because none of
            // them passes a time constant. They differ only by name.
            return Lxymax(L, fondo, PonderazioneA);
        }

        /// <summary>
        /// LAeqMax over total equivalent absorption area [dB]
        /// Maximum peak RMS value, slow filter
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <param name="T"></param>
        /// <returns></returns>
        public double LAeqmax_nT(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T)
        {
            // The _nT forms subtract the reverberation term K. The _n forms also subtract the
            // absorption term, so results depend on the method switch as well as the inputs.
            return Lxymax(L, fondo, PonderazioneA) - ReverbIndexK(T);
        }

        /// <summary>
        /// LAeqMax normalizedin output
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <param name="T"></param>
        /// <param name="V">Volume of source room [m3]</param>
        /// <returns></returns>
        public double LAeqmax_n(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T, double V)
        {
            return Lxymax(L, fondo, PonderazioneA) - ReverbIndexK(T) - AssorbimentoAcustico(V);
        }

        /// <summary>
        /// LAFMax over time [dB]
        /// Maximum peak RMS value, fast filter
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <returns></returns>
        public double LAFmax(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo)
        {
            return Lxymax(L, fondo, PonderazioneA);
        }

        /// <summary>
        /// LAFMax over total equivalent absorption area [dB]
        /// Maximum peak RMS value, fast filter
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <param name="T"></param>
        /// <returns></returns>
        public double LAFmax_nT(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T)
        {
            return Lxymax(L, fondo, PonderazioneA) - ReverbIndexK(T);
        }

        /// <summary>
        /// LAFMax normalizedin output
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <param name="T"></param>
        /// <param name="V">Volume of source room [m3]</param>
        /// <returns></returns>
        public double LAFmax_n(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T, double V)
        {
            return Lxymax(L, fondo, PonderazioneA) - ReverbIndexK(T) - AssorbimentoAcustico(V);
        }

        /// <summary>
        /// LASMax over time [dB]
        /// Maximum peak RMS value, slow filter
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <returns></returns>
        public double LASmax(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo)
        {
            return Lxymax(L, fondo, PonderazioneA);
        }

        /// <summary>
        /// LASMax over total equivalent absorption area [dB]
        /// Maximum peak RMS value, slow filter
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <param name="T"></param>
        /// <returns></returns>
        public double LASmax_nT(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T)
        {
            return Lxymax(L, fondo, PonderazioneA) - ReverbIndexK(T);
        }

        /// <summary>
        /// LASMax normalizedin output
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <param name="T"></param>
        /// <param name="V">Volume of source room [m3]</param>
        /// <returns></returns>
        public double LASmax_n(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T, double V)
        {
            return Lxymax(L, fondo, PonderazioneA) - ReverbIndexK(T) - AssorbimentoAcustico(V);
        }

        /// <summary>
        /// LCSMax over time [dB]
        /// Maximum peak RMS value, slow filter
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <returns></returns>
        public double LCSmax(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo)
        {
            return Lxymax(L, fondo, PonderazioneC);
        }

        /// <summary>
        /// LCSMax over total equivalent absorption area [dB]
        /// Maximum peak RMS value, slow filter
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <param name="T"></param>
        /// <returns></returns>
        public double LCSmax_nT(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T)
        {
            return Lxymax(L, fondo, PonderazioneC) - ReverbIndexK(T);
        }

        /// <summary>
        /// LCSMax normalizedin output
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <param name="T"></param>
        /// <param name="V">Volume of source room [m3]</param>
        /// <returns></returns>
        public double LCSmax_n(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T, double V)
        {
            return Lxymax(L, fondo, PonderazioneC) - ReverbIndexK(T) - AssorbimentoAcustico(V);
        }

        /// <summary>
        /// LCFMax over time [dB]
        /// Maximum peak RMS value, fast filter
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <returns></returns>
        public double LCFmax(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo)
        {
            return Lxymax(L, fondo, PonderazioneC);
        }

        /// <summary>
        /// LCFMax over total equivalent absorption area [dB]
        /// Maximum peak RMS value, fast filter
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <param name="T"></param>
        /// <returns></returns>
        public double LCFmax_nT(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T)
        {
            return Lxymax(L, fondo, PonderazioneC) - ReverbIndexK(T);
        }

        /// <summary>
        /// LCFMax normalizedin output
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <param name="T"></param>
        /// <param name="V">Volume of source room [m3]</param>
        /// <returns></returns>
        public double LCFmax_n(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T, double V)
        {
            return Lxymax(L, fondo, PonderazioneC) - ReverbIndexK(T) - AssorbimentoAcustico(V);
        }

        /// <summary>
        /// LCeqmax over time [dB]
        /// Maximum peak RMS value, slow filter
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <returns></returns>
        public double LCeqmax(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo)
        {
            return Lxymax(L, fondo, PonderazioneC);
        }

        /// <summary>
        /// LCeqMax over total equivalent absorption area [dB]
        /// Maximum peak RMS value, slow filter
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <param name="T"></param>
        /// <returns></returns>
        public double LCeqmax_nT(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T)
        {
            return Lxymax(L, fondo, PonderazioneC) - ReverbIndexK(T);
        }

        /// <summary>
        /// LCeqMax normalizedin output
        /// </summary>
        /// <param name="L"></param>
        /// <param name="fondo"></param>
        /// <param name="T"></param>
        /// <param name="V">Volume of source room [m3]</param>
        /// <returns></returns>
        public double LCeqmax_n(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T, double V)
        {
            return Lxymax(L, fondo, PonderazioneC) - ReverbIndexK(T) - AssorbimentoAcustico(V);
        }



        #region StdAvgSpl

        #region Rw
        /// <summary>
        /// `IndiceAbbattimentoStandardizzato` indice di 
        /// riduzione del rumore
        /// </summary>
        /// <param name="v2"></param>
        /// <param name="T"></param>
        /// <returns></returns>
        public double StdAvgSpl(double v2, double T)
        {
            // Subtracts 10*log10(T/T0). T equal to T0 (0.5 s by default) leaves v2 unchanged, and
            // T of 1 s removes about 3.0 dB. T of 0 or less gives an infinite or NaN result,
            // because there is no guard here unlike NormAvgSpl.
            return Precision.Round(v2 - 10 * Math.Log10(T / T0), 1);
        }
        #endregion

        #region R
        /// <summary>
        /// `IndiceAbbattimentoNormalizzato`
        /// indice di potere fonoisolante
        /// </summary>
        /// <param name="v2"></param>
        /// <param name="T"></param>
        /// <param name="V"></param>
        /// <returns></returns>
        public double NormAvgSpl(double v2, double T, double V)
        {
            // Non-positive volume or time would make the log undefined, so 0 is returned instead.
            // Callers cannot tell this 0 from a real level.
            if (V > 0 && T > 0)
            {
                // 0.16*V/T is the Sabine absorption area, compared with A0. Example: V 50 m3, T
                // 0.5 s gives 16 m2 against 10, so v2 rises by 10*log10(16/10), about 2.0 dB.
                return Precision.Round(v2 - 10 * Math.Log10(T * A0 / (0.16 * V)), 1);
            }
            return 0;
        }
        #endregion

        #endregion

        #region private functions
        #region Lxymax
        /// <summary>
        /// Frequency band L calculator
        /// </summary>
        /// <param name="Lxy"></param>
        /// <param name="fondo"></param>
        /// <param name="ponderazione"></param>
        /// <returns></returns>
        private double Lxymax(Dictionary<double, double[]> Lxy, Dictionary<double, double[]> fondo, Dictionary<double, double> ponderazione)
        {
            // The survey path ignores both fondo and the weighting table and reads only the key 0
            // readings.
            if (!EngineeringMethod) { return LxySurvey(Lxy); }
            return LxyEng(Lxy, fondo, ponderazione);
        }

        /// <summary>
        /// Energy-averages the first max readings. max must not exceed Lz.Length, or the loop
        /// throws. With Lz empty the level stays 0 and the difference from fondo decides the result.
        /// </summary>
        private double L(double[] Lz, int max, double fondo)
        {
            double ret = 0;

            double j = 0.0;
            double Cx = 0.0;

            if (Lz.Length > 0)
            {
                for (int i = 0; i < max; i++)
                {
                    j += Math.Pow(10, Lz[i] / 10);
                }
                ret = 10 * Math.Log10(j / max);
            }

            // Background correction needs the margin between signal and background. Example: 60 dB
            // over 54 dB gives a 6 dB margin, and 10*log10(1 - 10^-0.6) is about -1.3.
            Cx = ret - fondo;
            // For a margin of 0 or less the log argument is zero or negative, giving -Infinity or
            // NaN. That value is used only inside the 4..10 dB window, so it never reaches the
            // result.
            Cx = 10 * Math.Log10(1 - Math.Pow(10, (-0.1 * Cx)));

            // Within a 4 to 10 dB margin the correction is applied. Cx is negative, so adding it
            // lowers ret (60 becomes about 58.7 in the example). Above 10 dB the level is kept
            // as measured.
            if ((4 <= (ret - fondo)) && ((ret - fondo) <= 10))
                ret = ret + Cx;
            // A margin under 4 dB means background dominates, so the band is reported as 0 instead
            // of a level.
            else if ((ret - fondo) < 4)
            {
                ret = 0;
            }
            return Precision.Round(ret,1);
        }

        /// <summary>
        /// The survey path reads only the key 0 entry, with three readings and no background. Lxy
        /// must hold key 0 with at least three values, or the lookup or loop throws.
        /// </summary>
        private double LxySurvey(Dictionary<double, double[]> Lxy)
        {
            // Passing fondo 0 makes the margin equal the level itself. Readings averaging below 4
            // dB therefore still yield 0.
            return L(Lxy[0], 3, 0);
        }

        /// <summary>
        /// Sums weighted band levels energetically into one overall level. Every band key must also
        /// appear in the weighting table and in the background table.
        /// </summary>
        private double LxyEng(Dictionary<double, double[]> Lxy, Dictionary<double, double[]> fondo, Dictionary<double, double> ponderazione)
        {
            double ret = 0;

            double j = 0;
            foreach(double x in Lxy.Keys)
            {
                // A single band with no weighting or background entry discards the whole sum, so
                // the method returns 0 rather than a partial total.
                if (!ponderazione.ContainsKey(x) || !fondo.ContainsKey(x))
                {
                    j = 0;
                    break;
                }
                // One background reading is used as is. Several readings are combined with
                // MediadB.
                double f = fondo[x].Length == 1 ? fondo[x][0] : FunzioniMatematiche.MediadB(fondo[x]);
                // A band that L reports as 0 still adds 10^(weight/10) to the sum; it is not
                // skipped.
                double Lxx = L(Lxy[x], Lxy[x].Length, f) + ponderazione[x];
                j += Math.Pow(10, Lxx / 10);
            }
            // Rounding applies to log10(j) before scaling by 10, so the result steps in 1 dB. For
            // example, log10 of 6.237 rounds to 6.2, giving 62 dB.
            if (j > 0) ret = 10 * Precision.Round(Math.Log10(j), 1);
            return ret;
        }
        #endregion

        #region Reverberation index K
        /// <summary>
        /// Uses the arithmetic mean of all band reverberation times against T0. With times 0.4, 0.5
        /// and 0.6 s the mean is 0.5 and K is 0. An empty table gives 0.
        /// </summary>
        private double ReverbIndexKEng(Dictionary<double, double> T)
        {
            double ret = 0;
            double tot = 0;
            if (T.Keys.Count > 0)
            {
                foreach (double freq in T.Keys)
                {
                    tot += T[freq];
                }
                double tavg = tot / T.Keys.Count;
                ret = 10 * Math.Log10(tavg / T0);
            }
            return ret;
        }

        private double ReverbIndexK(Dictionary<double, double> T)
        {
            if (!EngineeringMethod)
            {
                return ReverbIndexKSurvey(T);
            }

            return ReverbIndexKEng(T);
        }
        #endregion
        /// <summary>
        /// Averages the 500, 1000 and 2000 Hz times, so three 0.5 s values give 0 dB. If any of the
        /// three bands is missing, the result is 0.
        /// </summary>
        private double ReverbIndexKSurvey(Dictionary<double, double> T)
        {
            double ret = 0;

            if (T.ContainsKey(500) && T.ContainsKey(1000) && T.ContainsKey(2000))
            {
                double t = (T[500] + T[1000] + T[2000]) / 3;
                ret = 10 * Math.Log10(t / T0);
            }

            return Precision.Round(ret,1);
        }

        #region Assorbimento Acustico
        /// <summary>
        /// Both methods run the same formula. The survey/engineering switch here does not change
        /// the value.
        /// </summary>
        private double AssorbimentoAcustico(double V)
        {
            if (!EngineeringMethod)
            {
                return AssorbimentoAcusticoSurvey(V);
            }

            return AssorbimentoAcusticoEng(V);
        }
        #endregion
        private double AssorbimentoAcusticoSurvey(double V)
        {
            // With A0 10, T0 0.5 and V 50 the ratio is 0.625 and this returns -2.0. V of 0 yields
            // a log of infinity and a negative V yields NaN, since neither is guarded here.
            return Precision.Round(10 * Math.Log10(A0 * T0 / (0.16 * V)), 1);
        }

        private double AssorbimentoAcusticoEng(double V)
        {
            return Precision.Round(10 * Math.Log10(A0 * T0 / (0.16 * V)), 1);
        }


        #region Coefficienti Correttivi
        /// <summary>
        /// Reference reverberation time in seconds and reference absorption area in m2. T0 must be
        /// nonzero, as every normalization divides by it.
        /// </summary>
        public double T0 { get; set; } = 0.5;
        public double A0 { get; set; } = 10;

        #endregion

        #region Ponderazioni x,y
        /// <summary>
        /// Keys must match the band keys of the measured and background tables exactly as doubles.
        /// The tables start empty, so the engineering method returns 0 until they are filled.
        /// </summary>
        public Dictionary<double, double> PonderazioneA { get; set; } = new Dictionary<double, double>();

        public Dictionary<double, double> PonderazioneC { get; set; } = new Dictionary<double, double>();


        #endregion
        #endregion
    }
}
