/*
 * Computes sound-insulation quantities band by band from four inputs: source-room levels,
 * receiving-room levels, background levels and reverberation times in milliseconds. It also folds
 * groups of three third-octave values into octave values. Each per-band metric first corrects the
 * receiving level for background noise through GetLivelloRicevente, which also resets and refills
 * the background flags and index lists. It then adds a normalisation term built from either the
 * Sabine absorption area of the receiving room or the reverberation time. ReferencePlot shifts a
 * reference curve in 1 dB steps against measured values until the summed unfavourable deviation
 * meets a limit. C1 and C2 turn a measured spectrum and a single-number value into rounded
 * correction terms.
 */
using MiriLia.NsModules.Interfaces;
using MiriLia.NsUtility;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriLia.NsModules
{
    /// <summary>
    /// Instance state is shared between calls: every per-band calculation rewrites FondoAlto,
    /// FondoMedio, FreqFondoAlto and FreqFondoMedio, so those describe only the most recent call.
    /// Errors are caught and logged inside each public calculation, and the array returned is
    /// whatever it held when the exception was thrown: empty if allocation had not happened yet,
    /// otherwise zeros or partly filled bands.
    /// </summary>
    public class NsAnalysisInsulation : BaseLogged, IAnalysisInsulation
    {

        /// <summary>
        /// Used for three jobs: as the 10 in every 10·log10, as the base of every 10^(L/10) energy
        /// conversion, and as the default reference area in A0L, A0D and Ln.
        /// </summary>
        public const double A0C = 10;
        /// <summary>
        /// Indices of bands whose receiving level was less than SogliaDifferenza2 dB above
        /// background and so got the fixed 1.3 dB reduction; cleared and refilled by
        /// GetLivelloRicevente.
        /// </summary>
        public List<int> FreqFondoAlto { get; set; } = new List<int>();
        /// <summary>
        /// Indices of bands whose receiving level was between SogliaDifferenza2 and
        /// SogliaDifferenza1 dB above background, both ends included, and so had the background
        /// energy subtracted; cleared and refilled by GetLivelloRicevente.
        /// </summary>
        public List<int> FreqFondoMedio { get; set; } = new List<int>();
        public double ReferenceFrequency { get; set; } = 500;
        /// <summary>
        /// Volume feeds the Sabine area of every A2 computed here, and Area is the surface used
        /// only by R; with the defaults a 500 ms band gives A2 = 0.16·25/0.5 = 8 m².
        /// </summary>
        public Room Ricevente { get; set; } = new Room { Area = 10, Volume = 25 }; //Ricevente
        public Room Emittente { get; set; } = new Room { Area = 10, Volume = 25 }; //Emittente
        /// <summary>
        /// Upper background threshold in dB: a band more than this above background keeps its
        /// measured receiving level unchanged.
        /// </summary>
        public double SogliaDifferenza1 { get; set; } = 10;//Soglia Differenza1
        /// <summary>
        /// Lower background threshold in dB: a band less than this above background is reduced by a
        /// flat 1.3 dB instead of an energy subtraction.
        /// </summary>
        public double SogliaDifferenza2 { get; set; } = 6;//Soglia Differenza2


        /// <summary>
        /// Copies the fixed reference constants into the settable copies, so Dn, Dne, Dls_2m_n,
        /// Lprimo_n, DnT, Dls_2m_n_T and Lprimo_nT start from area 10 m² and time 0.5 s until a
        /// caller overrides them.
        /// </summary>
        public NsAnalysisInsulation()
            : base()
        {
            A0Lvalue = A0L;
            A0Dvalue = A0D;
            T0Dvalue = T0D;
            
        }
        /// <summary>
        /// Fixed reference area read by the constructor; the calculations use A0Lvalue instead, so
        /// changing that property changes Dn and Dne without touching this one.
        /// </summary>
        public double A0L
        {
            get
            {
                return A0C;
            }
        }
        /// <summary>
        /// Fixed reference area; Dls_2m_n_Oct reads this directly, so it ignores any change to
        /// A0Dvalue.
        /// </summary>
        public double A0D
        {
            get
            {
                return A0C;
            }
        }
        /// <summary>
        /// Reference time in seconds; callers working in milliseconds multiply it by 1000, and
        /// Get_L2_oct and Dls_2m_n_T_Oct read it directly rather than T0Dvalue.
        /// </summary>
        public double T0D
        {
            get
            {
                return 0.5;
            }
        }
        /// <summary>
        /// True when at least one band in the last GetLivelloRicevente call fell below
        /// SogliaDifferenza2; false after any call where none did.
        /// </summary>
        public bool FondoAlto { get; set; }
        public bool FondoMedio { get; set; }

        /// <summary>
        /// Settable reference values: A0Lvalue enters Dn and Dne, A0Dvalue enters Dls_2m_n and
        /// Lprimo_n, T0Dvalue enters DnT, Dls_2m_n_T and Lprimo_nT; a zero T0Dvalue or A0Dvalue
        /// makes the guarded methods return 0 in every band.
        /// </summary>
        public double A0Lvalue { get; set; }
        public double A0Dvalue { get; set; }
        public double T0Dvalue { get; set; }
        /// <summary>
        /// Never set in this class, so it is 0 unless a caller assigns it, which makes
        /// VerificaSogliaDifferenza only reject bands where the receiving level is below
        /// background.
        /// </summary>
        public double SogliaDifferenzaMin { get; set; }
        /// <summary>
        /// Returns true only when both arrays have the same length and every band's receiving level
        /// exceeds background by at least SogliaDifferenzaMin; two empty arrays give true,
        /// differing lengths give false. Example with a minimum of 6: 50 against 45 differs by 5
        /// and makes the result false.
        /// </summary>
        public bool VerificaSogliaDifferenza(double[] Lricevente, double[] Lfondo)
        {
            Log.Debug("Begin");
            bool ret = false;
            try
            {
                if (Lricevente.Length == Lfondo.Length)
                {
                    ret = true;

                    for (int i = 0; i < Lricevente.Length; i++)
                    {
                        // Strict comparison, so a difference exactly equal to the minimum still
                        // passes; the first failing band ends the scan.
                        if (Lricevente[i] - Lfondo[i] < SogliaDifferenzaMin)
                        {
                            ret = false;
                            break;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                log.Error(ex);
            }
            log.Debug("End");

            return ret;
        }

        /// <summary>
        /// Applies Sabine's formula A = 0.16·V/T to each band, with V from Ricevente.Volume and T
        /// converted from milliseconds to seconds. Empty input gives an empty array; if any band is
        /// zero the whole result stays all zeros rather than dividing by zero. Example: 400 ms with
        /// V = 25 gives 0.16·25/0.4 = 10 m².
        /// </summary>
        public double[] AreaAssorbimentoEquivalente(double[] tempiDiRiverbero)
        {
            Log.Debug("Begin");
            double[] A2 = new double[0];

            try
            {
                A2 = new double[tempiDiRiverbero.Length];

                if (tempiDiRiverbero.Length != 0)
                {
                    // A single zero time rejects every band, not just its own, so the caller sees
                    // all zeros.
                    if (!tempiDiRiverbero.Contains(0))
                    {
                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {
                            // The division by 1000 is what makes the millisecond input match the
                            // 0.16 constant, which is in seconds.
                            A2[i] = CalcolaAreaPerSingolaBanda(tempiDiRiverbero[i] / 1000, Ricevente.Volume);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return A2;
        }
        /// <summary>
        /// Per band: R = L1 − L2 + 10·log10(S/A), with L2 background-corrected and S taken from
        /// Ricevente.Area. Example: L1 80, L2 40 with background 25, T 500 ms, V 25 → A 8,
        /// 10·log10(10/8) = 0.97, so R = 40.97 dB.
        /// </summary>
        public double[] R(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero)
        {
            Log.Debug("Begin");
            double[] R = new double[0];

            try
            {
                R = new double[tempiDiRiverbero.Length];

                if (tempiDiRiverbero.Length != 0)
                {
                    // All four arrays must have the same length and no time may be zero; otherwise
                    // the result is the zero-filled array already sized to the time array.
                    if (!tempiDiRiverbero.Contains(0) && tempiDiRiverbero.Length == Lemittente.Length && Lricevente.Length == Lemittente.Length && Lfondo.Length == Lricevente.Length)
                    {

                        double[] A2 = AreaAssorbimentoEquivalente(tempiDiRiverbero);
                        double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {
                            R[i] = 0;
                            // A2 is zero only when the Sabine pass rejected the input, so this
                            // guard keeps Log10 from receiving a zero or infinite ratio.
                            if (A2[i] != 0)
                            {
                                R[i] = (Lemittente[i]) - (LRicevente[i]) + (A0C * Math.Log10(Ricevente.Area / A2[i]));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return R;
        }
        /// <summary>
        /// Per band: L1 − L2 + 10·log10(A0Lvalue/A), with the same checks as R but the reference
        /// area in place of the room surface. Example: L1 80, L2 40, T 200 ms, V 25 → A 20,
        /// 10·log10(10/20) = −3.01, result 36.99 dB.
        /// </summary>
        public double[] Dne(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero)
        {
            Log.Debug("Begin");
            double[] dne = new double[0];

            try
            {
                dne = new double[tempiDiRiverbero.Length];
                if (tempiDiRiverbero.Length != 0)
                {
                    if (!tempiDiRiverbero.Contains(0) && tempiDiRiverbero.Length == Lemittente.Length && Lricevente.Length == Lemittente.Length && Lfondo.Length == Lricevente.Length)
                    {
                        double[] A2 = AreaAssorbimentoEquivalente(tempiDiRiverbero);
                        double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {
                            dne[i] = 0;
                            if (A2[i] != 0)
                            {
                                dne[i] = (Lemittente[i]) - LRicevente[i] + (A0C * Math.Log10(A0Lvalue / A2[i]));
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return dne;
        }
        /// <summary>
        /// Like R but the surface comes from the given partition's Area. Example: partition area
        /// 12, A 8, L1 80, L2 40 → 40 + 10·log10(1.5) = 41.76 dB.
        /// </summary>
        public double[] Rprimo(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition)
        {
            Log.Debug("Begin");
            double[] Rprimo = new double[0];

            try
            {
                Rprimo = new double[tempiDiRiverbero.Length];

                if (tempiDiRiverbero.Length != 0)
                {
                    if (!tempiDiRiverbero.Contains(0) && tempiDiRiverbero.Length == Lemittente.Length && Lricevente.Length == Lemittente.Length && Lfondo.Length == Lricevente.Length)
                    {

                        double[] A2 = AreaAssorbimentoEquivalente(tempiDiRiverbero);
                        double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {

                            Rprimo[i] = 0;
                            if (A2[i] != 0)
                            {
                                // partition is read only here, after the length checks, so a null
                                // partition throws inside the try and returns the zero-filled
                                // array.
                                Rprimo[i] = (Lemittente[i]) - (LRicevente[i]) + (A0C * Math.Log10(partition.Area / A2[i]));
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return Rprimo;
        }
        /// <summary>
        /// Octave value −10·log10(mean 10^(−X/10)) of third-octave values. Input with three or fewer
        /// values returns an empty array.
        /// </summary>
        public double[] Rprimo_Oct(double[] thirdValues)
        {
            log.Debug("Begin");
            double[] Rprimo_Oct = new double[0];

            try
            {
                OctaveAverage(thirdValues, ref Rprimo_Oct);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return Rprimo_Oct;
        }
        /// <summary>
        /// Same as Rprimo with a further 1.5 dB subtracted in every computed band; the Rprimo
        /// example becomes 41.76 − 1.5 = 40.26 dB.
        /// </summary>
        public double[] Rprimo45(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition)
        {
            Log.Debug("Begin");
            double[] Rprimo45 = new double[0];

            try
            {
                Rprimo45 = new double[tempiDiRiverbero.Length];

                if (tempiDiRiverbero.Length != 0)
                {
                    if (!tempiDiRiverbero.Contains(0) && tempiDiRiverbero.Length == Lemittente.Length && Lricevente.Length == Lemittente.Length && Lfondo.Length == Lricevente.Length)
                    {
                        double[] A2 = AreaAssorbimentoEquivalente(tempiDiRiverbero);
                        double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {

                            Rprimo45[i] = 0;
                            if (A2[i] != 0)
                            {
                                Rprimo45[i] = (Lemittente[i]) - (LRicevente[i]) + (A0C * Math.Log10(partition.Area / A2[i])) - 1.5;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return Rprimo45;
        }
        /// <summary>
        /// Folds third-octave results into octaves with the same energy mean as Rprimo_Oct, so the
        /// input should come in complete groups of three; leftover values are ignored and three or
        /// fewer values give an empty array.
        /// </summary>
        public double[] Rprimo45_Oct(double[] thirdValues)
        {
            log.Debug("Begin");
            double[] Rprimo45_Oct = new double[0];

            try
            {
                OctaveAverage(thirdValues, ref Rprimo45_Oct);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return Rprimo45_Oct;
        }

        /// <summary>
        /// Same as Rprimo with 3 dB subtracted in every computed band; the Rprimo example becomes
        /// 38.76 dB. Bands rejected by the checks stay 0 rather than −3.
        /// </summary>
        public double[] Rprimo_trs(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition)
        {
            Log.Debug("Begin");
            double[] Rprimo_trs = new double[0];

            try
            {
                Rprimo_trs = new double[tempiDiRiverbero.Length];

                if (tempiDiRiverbero.Length != 0)
                {
                    if (!tempiDiRiverbero.Contains(0) && tempiDiRiverbero.Length == Lemittente.Length && Lricevente.Length == Lemittente.Length && Lfondo.Length == Lricevente.Length)
                    {

                        double[] A2 = AreaAssorbimentoEquivalente(tempiDiRiverbero);
                        double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {

                            Rprimo_trs[i] = 0;
                            if (A2[i] != 0)
                            {
                                Rprimo_trs[i] = (Lemittente[i]) - (LRicevente[i]) + (A0C * Math.Log10(partition.Area / A2[i])) - 3;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return Rprimo_trs;
        }
        /// <summary>
        /// Computes the same expression as Dne with the same guards, so both return equal arrays
        /// for equal inputs and settings.
        /// </summary>
        public double[] Dn(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero)
        {
            Log.Debug("Begin");
            double[] Dn = new double[0];

            try
            {
                Dn = new double[tempiDiRiverbero.Length];

                if (tempiDiRiverbero.Length != 0)
                {
                    if (!tempiDiRiverbero.Contains(0) && tempiDiRiverbero.Length == Lemittente.Length && Lricevente.Length == Lemittente.Length && Lfondo.Length == Lricevente.Length)
                    {
                        double[] A2 = AreaAssorbimentoEquivalente(tempiDiRiverbero);
                        double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {
                            Dn[i] = 0;
                            if (A2[i] != 0)
                            {
                                Dn[i] = (Lemittente[i]) - (LRicevente[i]) + (A0C * Math.Log10(A0Lvalue / A2[i]));
                            }

                        }
                    }
                }
            }

            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return Dn;
        }
        /// <summary>
        /// DnT = L1 − L2 + 10·log10(T/T0). At T = 1000 ms: 40 + 10·log10(1000/500) = 43.01 dB.
        /// </summary>
        public double[] DnT(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero)
        {
            Log.Debug("Begin");
            double[] DnT = new double[0];

            try
            {
                DnT = new double[tempiDiRiverbero.Length];
                if (tempiDiRiverbero.Length != 0)
                {
                    if (!tempiDiRiverbero.Contains(0) && tempiDiRiverbero.Length == Lemittente.Length && Lricevente.Length == Lemittente.Length && Lfondo.Length == Lricevente.Length)
                    {
                        double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {

                            double kkk = Lemittente[i] - LRicevente[i];
                            // The reverberation time stays in milliseconds, so the 0.5 s reference
                            // is scaled by 1000 to make the ratio dimensionless; zero times never
                            // reach Log10 because of the Contains check.
                            DnT[i] = kkk + (A0C * Math.Log10(tempiDiRiverbero[i] / (1000 * T0Dvalue)));
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return DnT;
        }
        /// <summary>
        /// Octave form of DnT through the energy mean of each group of three third-octave values;
        /// fewer than four values give an empty array.
        /// </summary>
        public double[] DnT_Oct(double[] thirdValues)
        {
            log.Debug("Begin");
            double[] dntOct = new double[0];

            try
            {
                OctaveAverage(thirdValues, ref dntOct);
            }

            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return dntOct;
        }
        /// <summary>
        /// Computes the same reverberation-time normalisation as DnT: L1 − L2 +
        /// 10·log10(T/(1000·T0Dvalue)) per band, with the same checks.
        /// </summary>
        public double[] Dls_2m_n_T(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero)
        {
            Log.Debug("Begin");
            double[] dls_2m_n_T = new double[0];

            try
            {
                dls_2m_n_T = new double[tempiDiRiverbero.Length];

                if (tempiDiRiverbero.Length != 0)
                {
                    if (!tempiDiRiverbero.Contains(0) && tempiDiRiverbero.Length == Lemittente.Length && Lricevente.Length == Lemittente.Length && Lfondo.Length == Lricevente.Length)
                    {
                        double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {
                            dls_2m_n_T[i] = Lemittente[i] - LRicevente[i] + (A0C * Math.Log10(tempiDiRiverbero[i] / (1000 * T0Dvalue)));
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return dls_2m_n_T;
        }
        /// <summary>
        /// Octave form of the time-normalised difference. Each octave source level is the energy
        /// sum of three thirds. The receiving side normalises each third by its own time before
        /// summing, through Get_L2_oct, and the octave time term then cancels out. Example: source
        /// thirds 70 dB, receiving thirds 50 dB at 1000 ms: 74.77 − 51.76 = 23.01 dB.
        /// </summary>
        public double[] Dls_2m_n_T_Oct(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero)
        {
            Log.Debug("Begin");
            double[] dls_2m_n_TOct = new double[0];

            try
            {
                // Needs more than three source values; the count of octaves is a floor division,
                // so 16 thirds give 5 octaves and the last value is ignored. Only the source
                // length is checked, so shorter receiving, background or time arrays throw inside
                // the loop and leave later octaves at 0.
                if (Lemittente.Length > 3)
                {
                    int length = Lemittente.Length / 3;
                    dls_2m_n_TOct = new double[length];

                    // The background correction runs over all thirds before grouping, so the flag
                    // lists refer to third-octave indices.
                    double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                    for (int i = 0; i < length; i++)
                    {
                        // The octave source level is the energy sum of its three thirds.
                        double Loct = Get_L_1m_Oct(Lemittente, i);
                        double Toct = Get_T_oct(tempiDiRiverbero, i);
                        // Returns the octave receiving level re-referenced to the mean octave
                        // time, which the next line removes again.
                        double L2 = Get_L2_oct(tempiDiRiverbero, LRicevente, i, Toct);
                        // Uses T0D directly with Toct already in seconds, unlike the per-band
                        // methods that scale T0Dvalue by 1000.
                        dls_2m_n_TOct[i] = (Loct - (L2 - A0C * Math.Log10(Toct / T0D)));
                    }
                }
            }

            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return dls_2m_n_TOct;
        }
        /// <summary>
        /// Area normalization: L1 − L2 − 10·log10(A/A0). Bands with any zero factor return 0.
        /// </summary>
        public double[] Dls_2m_n(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition)
        {
            Log.Debug("Begin");
            double[] dls_2m_n = new double[0];

            try
            {

                dls_2m_n = new double[tempiDiRiverbero.Length];
                // Computed before the checks; when a time is zero it is all zeros, but the check
                // below then skips the loop anyway.
                double[] A2 = AreaAssorbimentoEquivalente(tempiDiRiverbero);

                if (tempiDiRiverbero.Length != 0)
                {
                    if (!tempiDiRiverbero.Contains(0) && tempiDiRiverbero.Length == Lemittente.Length && Lricevente.Length == Lemittente.Length && Lfondo.Length == Lricevente.Length)
                    {
                        double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {
                            // Subtracting 10·log10(A/A0) equals adding 10·log10(A0/A). Example: L1
                            // 80, L2 40, A 20, A0 10 → 40 − 3.01 = 36.99 dB.
                            dls_2m_n[i] =
                                     T0Dvalue != 0 && A0Dvalue != 0 && tempiDiRiverbero[i] != 0 && A2[i] != 0 ?
                                (Lemittente[i]) - (LRicevente[i])
                                - (A0C * Math.Log10(A2[i] / A0Dvalue))
                                : 0;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return dls_2m_n;
        }
        /// <summary>
        /// Octave form that subtracts the area term from the octave level difference. Needs more
        /// than three bands.
        /// </summary>
        public double[] Dls_2m_n_Oct(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition)
        {
            Log.Debug("Begin");

            double[] dls_2m_n_Oct = new double[0];

            try
            {
                if (Lemittente.Length > 3)
                {
                    int length = Lemittente.Length / 3;
                    dls_2m_n_Oct = new double[length];

                    double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                    for (int i = 0; i < length; i++)
                    {
                        double Loct = Get_L_1m_Oct(Lemittente, i);
                        double Toct = Get_T_oct(tempiDiRiverbero, i);
                        double L2 = Get_L_1m_Oct(LRicevente, i);
                        // The octave area comes from the mean of the three times in seconds, not
                        // from averaging three per-third areas.
                        double A2 = CalcolaAreaPerSingolaBanda(Toct, Ricevente.Volume);
                        // Example: source thirds 70 dB → 74.77, receiving thirds 50 dB → 54.77,
                        // times 400, 500, 600 ms → 0.5 s → A 8 m², so the result is 74.77 − (54.77
                        // − 0.97) = 20.97 dB.
                        dls_2m_n_Oct[i] = (Loct) - (L2 + (A0C * Math.Log10(A2 / A0D)));
                    }
                }
            }

            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return dls_2m_n_Oct;
        }
        /// <summary>
        /// Area-normalised receiving level: L2 + 10·log10(A/A0Dvalue) per band; no source level is
        /// involved, so only the receiving, background and time lengths are checked. Example: L2
        /// 50, T 200 ms, V 25 → A 20 → 53.01 dB.
        /// </summary>
        public double[] Lprimo_n(double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero)
        {
            Log.Debug("Begin");
            double[] Lprimo_n = new double[0];

            try
            {
                Lprimo_n = new double[tempiDiRiverbero.Length];
                double[] A2 = AreaAssorbimentoEquivalente(tempiDiRiverbero);

                if (tempiDiRiverbero.Length != 0)
                {
                    if (!tempiDiRiverbero.Contains(0) && Lfondo.Length == Lricevente.Length && Lfondo.Length == tempiDiRiverbero.Length)
                    {
                        double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {
                            // A zero A0Dvalue or area gives 0 for the band instead of dividing by
                            // zero.
                            Lprimo_n[i] = A0Dvalue != 0 && A2[i] != 0 ? LRicevente[i] + (A0C * Math.Log10(A2[i] / A0Dvalue)) : 0;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return Lprimo_n;
        }
        /// <summary>
        /// Octave receiving level as the energy sum of each group of three thirds, e.g. three
        /// thirds of 60 dB give 64.77 dB; fewer than four values give an empty array.
        /// </summary>
        public double[] Lprimo_n_Oct(double[] thirdValues)
        {
            log.Debug("Begin");
            double[] Lprimo_n_Oct = new double[0];
            try
            {
                OctaveSum(thirdValues, ref Lprimo_n_Oct);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return Lprimo_n_Oct;
        }
        /// <summary>
        /// Standardized level L2 − 10·log10(T/T0): 1000 ms removes 3.01 dB. A zero T gives 0 in
        /// every band.
        /// </summary>
        public double[] Lprimo_nT(double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition)
        {
            Log.Debug("Begin");
            double[] Lprimo_nT = new double[0];

            try
            {
                Lprimo_nT = new double[tempiDiRiverbero.Length];

                if (tempiDiRiverbero.Length != 0)
                {
                    if (!tempiDiRiverbero.Contains(0) && Lfondo.Length == Lricevente.Length && Lfondo.Length == tempiDiRiverbero.Length)
                    {

                        double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);

                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {
                            // The zero-time guard cannot fire after the Contains check, but the
                            // T0Dvalue guard still applies when a caller sets it to 0.
                            Lprimo_nT[i] =
                               T0Dvalue != 0 && tempiDiRiverbero[i] != 0
                               ?
                                   LRicevente[i] - (A0C * Math.Log10(tempiDiRiverbero[i] / (1000 * T0Dvalue)))
                               : 0;

                        }
                    }
                }
            }

            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return Lprimo_nT;
        }
        /// <summary>
        /// Energy-sums groups of three third-octave values like Lprimo_n_Oct, so three thirds of 60
        /// dB give 64.77 dB.
        /// </summary>
        public double[] Lprimo_nT_Oct(double[] thirdValues)
        {
            log.Debug("Begin");
            double[] Lprimo_nT_Oct = new double[0];
            try
            {
                OctaveSum(thirdValues, ref Lprimo_nT_Oct);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return Lprimo_nT_Oct;
        }
        /// <summary>
        /// Area-normalised receiving level like Lprimo_n, but the reference area is the fixed
        /// constant 10 and the guard tests T0Dvalue and time instead of the area. Example: L2 50, T
        /// 500 ms, V 25 → A 8 → 50 + 10·log10(0.8) = 49.03 dB.
        /// </summary>
        public double[] Ln(double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition)
        {
            Log.Debug("Begin");
            double[] ln = new double[0];

            try
            {
                ln = new double[tempiDiRiverbero.Length];

                if (tempiDiRiverbero.Length != 0)
                {
                    if (!tempiDiRiverbero.Contains(0) && Lfondo.Length == Lricevente.Length && tempiDiRiverbero.Length == Lfondo.Length)
                    {
                        double[] LRicevente = GetLivelloRicevente(Lricevente, Lfondo);
                        double[] A2 = AreaAssorbimentoEquivalente(tempiDiRiverbero);

                        for (int i = 0; i < tempiDiRiverbero.Length; i++)
                        {
                            ln[i] = T0Dvalue != 0 && tempiDiRiverbero[i] != 0
                                ? LRicevente[i] + A0C * Math.Log10(A2[i] / A0C)
                                : 0;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                log.Error(ex);
            }

            log.Debug("End");

            return ln;
        }
        /// <summary>
        /// Builds a reference curve from the index keys found in reference, then moves it in whole
        /// dB until the summed unfavourable deviation is as close to maxScostamento as the chosen
        /// direction allows. Normally a band is unfavourable when the reference is above the
        /// measured value; with sfavorevoleSeEccede it is the opposite. Example in the normal mode:
        /// a starting sum 20 below 32 triggers upward shifts; if they give sums 25, 30 and 35, the
        /// 35 step is dropped and the +2 dB curve with sum 30 is returned.
        /// </summary>
        public Dictionary<double, double> ReferencePlot(out double sommaSfavorevoli, Dictionary<double, double> index, Dictionary<double, InsulationReferenceValues> reference, bool isThird, double maxScostamento = 32, bool sfavorevoleSeEccede = false)
        {
            Dictionary<double, double> ret = new Dictionary<double, double>();//ritorno il riferimento migliorato
            sommaSfavorevoli = 0;

            if (reference.Count > 0)
            {
                // Keys are matched by exact double equality, so an index key not present in
                // reference is simply left out of the curve.
                ret = InitReference(index, reference, isThird);

                if (index.Count > 0)
                {
                    sommaSfavorevoli = SommaSfavorevoli(ret, index, sfavorevoleSeEccede);

                    // Below the limit the curve moves toward more unfavourable deviation; at or
                    // above it, toward less.
                    if (sommaSfavorevoli < maxScostamento)
                    {
                        ret = sfavorevoleSeEccede
                            ? AvvicinaDallAlto(maxScostamento, ret, index, ref sommaSfavorevoli, sfavorevoleSeEccede)
                            : AvvicinaDalBasso(maxScostamento, ret, index, ref sommaSfavorevoli, sfavorevoleSeEccede);

                    }
                    else
                    {
                        ret = sfavorevoleSeEccede
                            ? AvvicinaDalBasso(maxScostamento, ret, index, ref sommaSfavorevoli, sfavorevoleSeEccede)
                            : AvvicinaDallAlto(maxScostamento, ret, index, ref sommaSfavorevoli, sfavorevoleSeEccede);

                    }
                    // The caller gets the sum of the curve returned, not of a candidate that was not kept.
                    sommaSfavorevoli = SommaSfavorevoli(ret, index, sfavorevoleSeEccede);
                }
            }

            return ret;
        }
        /// <summary>
        /// Returns the first correction term from the C-family reference spectra, or, when
        /// isCalpestio is set, the impact-mode term that ignores reference, isThird and both range
        /// flags.
        /// </summary>
        public int C1(double Xw, Dictionary<double, double> X, Dictionary<double, InsulationReferenceValues> reference, bool isThird, bool C50 = false, bool C5000 = false, bool isCalpestio = false)
        {

            if (!isCalpestio)
            {
                return CalcolaC(Xw, X, reference, isThird, 1, C50, C5000);
            }
            else
            {
                return CalcolaCCalpestio(Xw, X);
            }

        }
        /// <summary>
        /// Same as C1 but uses the Ctr-family reference spectra; in impact mode it returns exactly
        /// what C1 returns.
        /// </summary>
        public int C2(double Xw, Dictionary<double, double> X, Dictionary<double, InsulationReferenceValues> reference, bool isThird, bool C50 = false, bool C5000 = false, bool isCalpestio = false)
        {

            if (!isCalpestio)
            {
                return CalcolaC(Xw, X, reference, isThird, 2, C50, C5000);
            }
            else
            {
                return CalcolaCCalpestio(Xw, X);
            }
        }

        /// <summary>
        /// Returns background-corrected receiving levels and rebuilds the shared flags and index
        /// lists. Each band falls into exactly one of three cases by Delta = L2 − background: above
        /// SogliaDifferenza1 kept, between the thresholds energy-subtracted, below
        /// SogliaDifferenza2 reduced by 1.3 dB. With an empty or mismatched background array every
        /// band stays 0.
        /// </summary>
        private double[] GetLivelloRicevente(double[] Lricevente, double[] Lfondo)
        {
            double[] LRicevente = new double[Lricevente.Length];
            FreqFondoAlto.Clear();
            FreqFondoMedio.Clear();
            FondoMedio = false;
            FondoAlto = false;

            if ((Lfondo.Length != 0) && (Lfondo.Length == Lricevente.Length))
            {
                for (int i = 0; i < Lricevente.Length; i++)
                {
                    double Delta = Lricevente[i] - Lfondo[i];

                    // With defaults 10 and 6: 60 against 45 (Delta 15) keeps 60.
                    if (Delta > SogliaDifferenza1)
                    {
                        LRicevente[i] = Lricevente[i];
                    }

                    if (SogliaDifferenza2 <= Delta && Delta <= SogliaDifferenza1)
                    {
                        // Removes background energy: 50 against 42 (Delta 8) gives 10·log10(10^5 −
                        // 10^4.2) = 49.25 dB. Both threshold values themselves land in this case.
                        LRicevente[i] = A0C * Math.Log10(Math.Pow(A0C, Lricevente[i] / A0C) - Math.Pow(A0C, Lfondo[i] / A0C));
                        FondoMedio = true;
                        FreqFondoMedio.Add(i);
                    }

                    if (Delta < SogliaDifferenza2)
                    {
                        // Fixed correction rather than a subtraction: 45 against 42 (Delta 3)
                        // gives 43.7 dB.
                        LRicevente[i] = (Lricevente[i] - 1.3);
                        FondoAlto = true;
                        FreqFondoAlto.Add(i);
                    }
                }
            }

            return LRicevente;
        }

        /// <summary>
        /// Adds only positive deviations, in the direction chosen by sfavorevoleSeEccede. Example
        /// in the normal mode: reference 50 against measured 47 adds 3, while reference 50 against
        /// 53 adds nothing.
        /// </summary>
        private double SommaSfavorevoli(Dictionary<double, double> reference, Dictionary<double, double> index, bool sfavorevoleSeEccede)
        {
            double ret = 0;

            foreach (double r in reference.Keys)
            {
                double deltax = sfavorevoleSeEccede ? index[r] - reference[r] : reference[r] - index[r];

                if (index.ContainsKey(r) && deltax > 0)
                {
                    ret += deltax;
                }

            }

            return ret;
        }
        /// <summary>
        /// Returns a new dictionary with every reference value shifted by incremento dB, so the
        /// input curve is left unchanged and can still be returned if the shift is rejected.
        /// </summary>
        private Dictionary<double, double> IncrementaRiferimento(Dictionary<double, double> reference, int incremento)
        {
            Dictionary<double, double> ret = new Dictionary<double, double>();//ritorno il riferimento migliorato

            foreach (double r in reference.Keys)
            {

                ret.Add(r, reference[r] + incremento);//incremento o decremento conuno il riferimento

            }

            return ret;
        }

        /// <summary>
        /// Lowers the curve by 1 dB per step. In the normal mode every step is kept while the sum
        /// is above the limit, so it ends at the first curve within it. In impact mode the loop
        /// runs while the sum is below the limit and drops a step that takes it above, keeping the
        /// last curve within the limit.
        /// </summary>
        private Dictionary<double, double> AvvicinaDallAlto(double maxScostamento, Dictionary<double, double> reference, Dictionary<double, double> index, ref double sommaSfavorevoli, bool sfavorevoleSeEccede)
        {
            // The finiteness test stops the loop when a deviation sum becomes infinite or NaN,
            // which no further 1 dB shift could change.
            while (Double.IsFinite(sommaSfavorevoli) && (sfavorevoleSeEccede ? sommaSfavorevoli < maxScostamento : sommaSfavorevoli > maxScostamento))
            {

                Dictionary<double, double> candidato = IncrementaRiferimento(reference, -1);
                sommaSfavorevoli = SommaSfavorevoli(candidato, index, sfavorevoleSeEccede);
                // In impact mode a step that takes the sum past the limit is not kept.
                if (!sfavorevoleSeEccede || sommaSfavorevoli <= maxScostamento) reference = candidato;
            }

            return reference;
        }
        /// <summary>
        /// Each candidate is kept only if it still meets the limit (sum not above it), so the result
        /// is the last shift before crossing. In impact mode every step is kept until the sum is
        /// within the limit.
        /// </summary>
        private Dictionary<double, double> AvvicinaDalBasso(double maxScostamento, Dictionary<double, double> reference, Dictionary<double, double> index, ref double sommaSfavorevoli, bool sfavorevoleSeEccede)
        {
            while (Double.IsFinite(sommaSfavorevoli) && (sfavorevoleSeEccede ? sommaSfavorevoli > maxScostamento : sommaSfavorevoli < maxScostamento))
            {
                // Raises the curve by 1 dB per step. Whether the step is kept depends on the mode,
                // as the summary states, and sommaSfavorevoli ends up holding the last candidate's
                // sum even when that candidate was dropped.
                Dictionary<double, double> csopia = IncrementaRiferimento(reference, 1);
                sommaSfavorevoli = SommaSfavorevoli(csopia, index, sfavorevoleSeEccede); ;

                if (sfavorevoleSeEccede || sommaSfavorevoli <= maxScostamento)
                {
                    reference = csopia;
                }
            }

            return reference;
        }

        /// <summary>
        /// Builds the starting curve in index key order from the Third or Octave value, depending
        /// on isThird.
        /// </summary>
        private Dictionary<double, double> InitReference(Dictionary<double, double> index, Dictionary<double, InsulationReferenceValues> reference, bool isThird)
        {
            Dictionary<double, double> ret = new Dictionary<double, double>();
            foreach (double r in index.Keys)
            {
                if (reference.ContainsKey(r))
                {
                    // A band whose third and octave reference values are both zero is left out
                    // entirely, even if only the column not selected is zero.
                    if (reference[r].Third != 0 || reference[r].Octave != 0)
                    {
                        ret.Add(r, isThird ? reference[r].Third : reference[r].Octave);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Picks one C-family reference value per matched key from isThird, C50 and C5000. The four
        /// branches per mode are mutually exclusive: neither flag gives C, C5000 alone or both
        /// flags give the 50–5000 column, C50 alone gives 50–3150. Keys missing from reference
        /// leave trailing slots at 0.
        /// </summary>
        private double[] InitReferenceC1(Dictionary<double, double> index, Dictionary<double, InsulationReferenceValues> reference, bool isThird, bool C50 = false, bool C5000 = false)
        {
            int count = index.Count;
            double[] ret = new double[count];
            int c = 0;
            foreach (double r in index.Keys)
            {
                if (reference.ContainsKey(r))
                {
                    if (isThird && !C50 && !C5000)
                    {
                        ret[c++] = reference[r].C;
                    }
                    // The mix of & and && does not change the result here, since all operands are
                    // plain bools.
                    if ((isThird && !C50) & C5000)
                    {
                        ret[c++] = reference[r].C_50_5000;
                    }
                    if ((isThird & C50) && !C5000)
                    {
                        ret[c++] = reference[r].C_50_3150;
                    }
                    if (isThird & C50 & C5000)
                    {
                        ret[c++] = reference[r].C_50_5000;
                    }

                    ////Octave

                    if (!isThird && !C50 && !C5000)
                    {
                        ret[c++] = reference[r].OctaveC;
                    }
                    if ((!isThird && !C50) & C5000)
                    {
                        ret[c++] = reference[r].OctaveC_50_5000;
                    }
                    if (!isThird & C50 && !C5000)
                    {
                        ret[c++] = reference[r].OctaveC_50_3150;
                    }
                    if (!isThird & C50 & C5000)
                    {
                        ret[c++] = reference[r].OctaveC_50_5000;
                    }

                }
            }

            return ret;
        }

        /// <summary>
        /// Picks one Ctr-family value per matched key: Ctr when neither flag is set, the 50–5000
        /// column when either or both are. &amp;&amp; binds more loosely than |, so the test reads
        /// isThird &amp;&amp; (C50 | C5000).
        /// </summary>
        private double[] InitReferenceC2(Dictionary<double, double> index, Dictionary<double, InsulationReferenceValues> reference, bool isThird, bool C50 = false, bool C5000 = false)
        {
            int count = index.Count;
            double[] ret = new double[count];
            int c = 0;
            foreach (double r in index.Keys)
            {
                if (reference.ContainsKey(r))
                {
                    if (isThird && !C50 && !C5000)
                    {
                        ret[c++] = reference[r].Ctr;
                    }
                    if (isThird && C50 | C5000)
                    {
                        ret[c++] = reference[r].Ctr_50_5000;
                    }


                    //////Octave
                    if (!isThird && !C50 && !C5000)
                    {
                        ret[c++] = reference[r].OctaveCtr;
                    }
                    if (!isThird && C50 | C5000)
                    {
                        ret[c++] = reference[r].OctaveCtr_50_5000;
                    }

                }
            }

            return ret;
        }

        /// <summary>
        /// Computes −10·log10(Σ 10^((Sr − S)/10)) − Xw and rounds it. Example: Sr −10 dB in two
        /// bands, S 40 dB in both → sum 2·10^−5 → 46.99; with Xw 50 the term is −3.01, returned as
        /// −3. Empty X or reference gives 0.
        /// </summary>
        private int CalcolaC(double Xw, Dictionary<double, double> X, Dictionary<double, InsulationReferenceValues> reference, bool isThird, int calcolo, bool C50 = false, bool C5000 = false)
        {
            double Xnw = 0;


            if (X.Count > 0 && reference.Count > 0)
            {

                double[] Sr = calcolo == 1 ? InitReferenceC1(X, reference, isThird, C50, C5000) : InitReferenceC2(X, reference, isThird, C50, C5000);

                // Pairs measured values with reference values by position, which matches only when
                // every X key is also in reference; an unmatched key leaves a 0 slot that still
                // enters the sum.
                double[] S = X.Values.ToArray();
                double sum = 0;

                for (int i = 0; i < Sr.Length; i++)
                {
                    sum += Math.Pow(A0C, (Sr[i] - S[i]) / A0C);
                }

                Xnw = -10 * Math.Log10(sum) - Xw;
            }


            // Math.Round defaults to rounding halves to the even integer, so −2.5 becomes −2 and
            // 3.5 becomes 4.
            return (int)Math.Round(Xnw);
        }

        /// <summary>
        /// Impact-mode term: energy sum of all values, minus 15, minus Xw, rounded. Example: two
        /// bands of 60 dB → 63.01; with Xw 48 this gives 0.01, returned as 0.
        /// </summary>
        private int CalcolaCCalpestio(double Xw, Dictionary<double, double> X)
        {
            double Xnw = 0;

            foreach (double r in X.Keys)
            {
                Xnw += Math.Pow(A0C, X[r] / A0C);
            }

            return (int)Math.Round(A0C * Math.Log10(Xnw) - 15 - Xw);
        }

        /// <summary>
        /// Energy sum of the three values of one octave: thirds 70, 70 and 70 give 74.77 dB.
        /// octvaeIndex 0 reads elements 0 to 2, index 1 reads 3 to 5.
        /// </summary>
        private double Get_L_1m_Oct(double[] L1, int octvaeIndex)
        {
            return
                A0C * Math.Log10(Math.Pow(A0C, L1[octvaeIndex * 3] / A0C)
                      + Math.Pow(A0C, L1[(octvaeIndex * 3) + 1] / A0C)
                      + Math.Pow(A0C, L1[(octvaeIndex * 3) + 2] / A0C));
        }

        /// <summary>
        /// Arithmetic mean of the three reverberation times of one octave, converted to seconds:
        /// 400, 500 and 600 ms give 0.5 s.
        /// </summary>
        private double Get_T_oct(double[] tempiDiRiverbero, int octaveIndex)
        {
            return
                (tempiDiRiverbero[octaveIndex * 3] / 1000
                + tempiDiRiverbero[(octaveIndex * 3) + 1] / 1000
                + tempiDiRiverbero[(octaveIndex * 3) + 2] / 1000) / 3;
        }
        /// <summary>
        /// Normalises each third's receiving level by its own time as L − 10·log10(T/T0),
        /// energy-sums the three results, then adds back 10·log10(Toct/T0). Example: thirds of 50
        /// dB at 1000 ms → 46.99 each → 51.76, plus 3.01 for Toct 1 s → 54.77 dB.
        /// </summary>
        private double Get_L2_oct(double[] tempiDiRiverbero, double[] L2, int i, double Toct)
        {
            double second_T0 = A0C * Math.Log10(tempiDiRiverbero[i * 3] / (T0D * 1000));
            double seconf_T1 = A0C * Math.Log10(tempiDiRiverbero[(i * 3) + 1] / (T0D * 1000));
            double second_T2 = A0C * Math.Log10(tempiDiRiverbero[(i * 3) + 2] / (T0D * 1000));

            double L2_0 = (L2[i * 3] - second_T0) / A0C;
            double L2_2 = (L2[(i * 3) + 1] - seconf_T1) / A0C;
            double L2_3 = (L2[(i * 3) + 2] - second_T2) / A0C;

            double second_L2 = Math.Pow(A0C, L2_0) + Math.Pow(A0C, L2_2) + Math.Pow(A0C, L2_3);

            return A0C * Math.Log10(Toct / T0D) + A0C * Math.Log10(second_L2);
        }

        /// <summary>
        /// Sabine absorption area, expecting the time in seconds; callers guard against zero before
        /// calling.
        /// </summary>
        private double CalcolaAreaPerSingolaBanda(double tempoDiRiverbero, double V)
        {
            return (0.16 * V) / tempoDiRiverbero;
        }
        /// <summary>
        /// Energy sum of each group of three: ret[i] = 10·log10(Σ 10^(L/10)). With three or fewer
        /// values ret is left as the caller passed it, and one or two values beyond a full group
        /// are ignored.
        /// </summary>
        private static void OctaveSum(double[] thirdValues, ref double[] ret)
        {
            if (thirdValues.Length > 3)
            {
                // Floor division drops trailing values: 10 thirds give 3 octaves and the tenth is
                // not used.
                int lenOct = thirdValues.Length / 3;

                ret = new double[lenOct];

                for (int i = 0; i < lenOct; i++)
                {

                    ret[i] = A0C * Math.Log10(Math.Pow(A0C, thirdValues[i * 3] / A0C)
                                   + Math.Pow(A0C, thirdValues[(i * 3) + 1] / A0C)
                                   + Math.Pow(A0C, thirdValues[(i * 3) + 2] / A0C));

                }
            }
        }
        /// <summary>
        /// Insulation mean: three thirds of 60 dB give 60 dB, while 60, 60 and 50 give 53.98 dB.
        /// </summary>
        private static void OctaveAverage(double[] thirdValues, ref double[] ret)
        {
            if (thirdValues.Length > 3)
            {
                int lenOct = thirdValues.Length / 3;

                ret = new double[lenOct];

                for (int i = 0; i < lenOct; i++)
                {

                    ret[i] = -A0C * Math.Log10(Math.Pow(A0C, -thirdValues[i * 3] / A0C) / 3
                                   + Math.Pow(A0C, -thirdValues[(i * 3) + 1] / A0C) / 3
                                   + Math.Pow(A0C, -thirdValues[(i * 3) + 2] / A0C) / 3);

                }
            }
        }
    }


}
