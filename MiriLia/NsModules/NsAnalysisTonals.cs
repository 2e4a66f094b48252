/*
 * Detects tonal components in a band spectrum and turns them into a penalty in dB. RicercaTonali
 * walks every timestamp and band of a filtered minima spectrum. For each nonzero level it builds
 * an equal-loudness curve with GetIsofonica and keeps the band only if VerificaIsofonica finds no
 * other band of the unfiltered minima above that curve. Consecutive confirmed samples of one band
 * are merged into a single SingolaTonale. RicercaTonaliSurvey instead flags a band that beats both
 * neighbours by a per-range threshold. The phon/SPL conversions dispatch on PhonLevelNormative to
 * per-normative formulas, and GetPenalty sums 3 dB steps over confirmed tones.
 */
using MiriLia.NsUtility;
using MiriLia.NsModules.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriLia.NsModules
{
    /// <summary>
    /// Holds no state between calls apart from the two public threshold fields and the two daytime
    /// windows; of the windows, only OreDiurne is read by the code here.
    /// </summary>
    public class NsAnalysisTonals : BaseLogged, IAnalysisTonals
    {
        #region costants
        /// <summary>
        /// Fallback low-frequency limit used by GetPenalty only when the ComponentiTonali passed in
        /// has no positive LowFrequency. Being a public field, it can be changed per instance, and
        /// LowFrequency reflects the change.
        /// </summary>
        public int LOW_FREQUENCY = 500;
        /// <summary>
        /// Valore numerico in dB
        /// </summary>
        public int VALORE_DI_SPICCO = 5;
        #endregion
        #region properties
        /// <summary>
        /// Both getters read the int fields on each call, so they return them widened to double.
        /// </summary>
        public double LowFrequency { get { return LOW_FREQUENCY; } }
        public double ValoreSpiccoNormativa { get { return VALORE_DI_SPICCO; } }
        /// <summary>
        /// Both windows are built on 1 January of year 1 with only the hour set, 06:00 to 18:00.
        /// </summary>
        public IntervalloDateTime OreDiurneNormativa { get; set; } = new IntervalloDateTime() { 
            Start = new DateTime(1, 1, 1, 6, 0, 0), 
            End = new DateTime(1, 1, 1, 18, 0, 0) };
        /// <summary>
        /// The window that GetPenalty passes to IsDiurno to decide whether a tone endpoint is
        /// daytime; setting it changes which tones get the low-frequency penalty.
        /// </summary>
        public IntervalloDateTime OreDiurne { get; set; } = new IntervalloDateTime() {
            Start = new DateTime(1, 1, 1, 6, 0, 0),
                       End = new DateTime(1, 1, 1, 18, 0, 0)
        };
        #endregion
        #region public methods
        /// <summary>
        /// Returns one SingolaTonale per run of consecutive confirmed samples in a band.
        /// spettroDeiMinimiFiltrato supplies the candidate levels and spettroDeiMinimi the levels
        /// checked against each curve; both are indexed [timestamp][band], with band order matching
        /// pars.bands.
        /// </summary>
        public ComponentiTonali RicercaTonali(RicercaTonaliParameters pars)
        {
            #region Begin
            log.Debug("Begin");
            var retVal = new ComponentiTonali()
            {
                TonaliSingole = new List<SingolaTonale>()
                , DocumentId = pars.documentId
            };
            try
            {

                // Last tone created for each band index, so a later sample can extend it instead
                // of starting a new one; every slot starts null.
                SingolaTonale[] singoleTonali = new SingolaTonale[pars.bands.Count];
                for (int index = 0; index < pars.spettroDeiMinimiFiltrato.Count; index++)
                {
                    var timeStamp = pars.spettroDeiMinimiFiltrato.Timestamps[index];
                    var timeStampPrecedente = index > 0
                        ? pars.spettroDeiMinimiFiltrato.Timestamps[index - 1]
                        : DateTime.MinValue;
                    for (int bn = 0; bn < pars.bands.Count; bn++)
                    {
                        // Bands whose filtered level is exactly zero are skipped without building
                        // a curve.
                        if (pars.spettroDeiMinimiFiltrato.Values[index][bn] != 0)
                        {
                            // The curve passes through this band's filtered level and is evaluated
                            // over every band in pars.bands under the chosen ISO normative.
                            var isofonicaParameters = new GetIsofonicaParameters(
                                pars.bands,
                                pars.spettroDeiMinimiFiltrato.Values[index][bn],
                                pars.bands[bn],
                                pars.lpParameters,
                                pars.normativa.Iso);
                            var isofonica = GetIsofonica(isofonicaParameters);
                            // Confirmation reads the unfiltered minima at the same timestamp
                            // index; if that series has fewer timestamps, the sample is rejected.
                            var confermata = VerificaIsofonica(isofonica, pars.spettroDeiMinimi, pars.bands, index, pars.bands[bn]);
                            if (confermata)
                            {
                                var singolaTonale = singoleTonali[bn];
                                // A tone continues only when its last End equals the previous
                                // timestamp (the current one when avanti, whose window runs
                                // forward); any gap starts a new SingolaTonale. At index 0 the
                                // previous timestamp is DateTime.MinValue, so the first sample
                                // always starts a new tone.
                                if (singolaTonale is not null && singolaTonale.IntervalloAttivazione.End == (pars.avanti ? timeStamp : timeStampPrecedente))
                                {
                                    // Example, avanti with durata 10 s: a tone ending at 12:00:10
                                    // is matched by the sample at 12:00:10 and now ends at
                                    // 12:00:20. Without avanti, End simply becomes the current
                                    // timestamp.
                                    singolaTonale.IntervalloAttivazione.End = pars.avanti ? timeStamp + pars.durata : timeStamp;
                                    // The tone keeps the lowest level seen over its run, and Phon
                                    // is recomputed only when that minimum drops; Phon is 0 when
                                    // the band has no LpParameters.
                                    if (pars.spettroDeiMinimiFiltrato.Values[index][bn] < singolaTonale.Intensità)
                                    {
                                        singolaTonale.Intensità = pars.spettroDeiMinimiFiltrato.Values[index][bn];
                                        singolaTonale.Phon = pars.lpParameters.ContainsKey(pars.bands[bn])
                                            ? GetLoudnessLevelFromSoundPressureLevel(
                                            pars.spettroDeiMinimiFiltrato.Values[index][bn],
                                            pars.lpParameters[pars.bands[bn]],
                                            pars.normativa.Iso)
                                            : 0;
                                    }

                                }
                                else
                                {
                                    // With avanti the timestamp opens the window, otherwise it
                                    // closes it. For example, 12:00:10 with durata 10 s gives
                                    // 12:00:10 to 12:00:20, or 12:00:00 to 12:00:10.
                                    var tsInizio = pars.avanti ? timeStamp : timeStamp - pars.durata;
                                    var tsFine = pars.avanti ? timeStamp + pars.durata : timeStamp;
                                    var tmp = new SingolaTonale()
                                    {
                                        Band = pars.bands[bn],
                                        IntervalloAttivazione = new IntervalloDateTime()
                                        {
                                            Start = tsInizio,
                                            End = tsFine
                                        },
                                        DurataIntervalloMisura = Convert.ToInt32(pars.durata.TotalSeconds),
                                        DurataSorgente = pars.durataSorgente,
                                        Intensità = pars.spettroDeiMinimiFiltrato.Values[index][bn],
                                        Phon = pars.lpParameters.ContainsKey(pars.bands[bn])
                                            ? GetLoudnessLevelFromSoundPressureLevel(
                                            pars.spettroDeiMinimiFiltrato.Values[index][bn],
                                            pars.lpParameters[pars.bands[bn]],
                                            pars.normativa.Iso)
                                            : 0,
                                        ValoreSpicco = Convert.ToInt32(pars.spettroDeiMinimiFiltrato.ValoreSpicco),
                                        SorgenteId = pars.sorgente.Id
                                    };
                                    // When the source has an interval containing this timestamp,
                                    // it clips the new tone so it neither starts before nor ends
                                    // after that interval. Extensions in the branch above are not
                                    // clipped. With evenly spaced timestamps, a clipped End no
                                    // longer equals the next timestamp, so the next sample starts
                                    // a new tone.
                                    var tsStart = pars.sorgente.GetIntervallo(timeStamp)?.Start;
                                    var tsEnd = pars.sorgente.GetIntervallo(timeStamp)?.End;

                                    if (tsStart is not null && tsStart > tsInizio)
                                    {
                                        tmp.IntervalloAttivazione.Start = tsStart.Value;
                                    }
                                    if (tsEnd is not null && tsEnd < tsFine)
                                    {
                                        tmp.IntervalloAttivazione.End = tsEnd.Value;
                                    }
                                    retVal.TonaliSingole.Add(tmp);
                                    // The same object sits in retVal, so later extensions through
                                    // this slot show up in the returned list.
                                    singoleTonali[bn] = tmp;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // Rethrows after logging, so callers get the exception and no partial result.
                throw;
            }
            #region End
            log.Debug("End");
            #endregion
            return retVal;
            #endregion
        }
        /// <summary>
        /// A band is tonal at a timestamp when its level exceeds both adjacent bands by more than
        /// the threshold of the frequency range containing it. Runs over consecutive timestamps are
        /// merged into one tone per run.
        /// </summary>
        public ComponentiTonali RicercaTonaliSurvey(RicercaTonaliSurveyParameters pars)
        {
            log.Debug("Begin");
            var retVal = new ComponentiTonali()
            {
                TonaliSingole = new List<SingolaTonale>()
                ,
                DocumentId = pars.documentId
            };
            try
            {
                SingolaTonale previous = null;
                // The first and last bands are skipped because SetTonale compares band i with i-1
                // and i+1.
                for (int i=1; i<pars.bands.Count-1; i++)
                {
                    // Reset for each band so a run never carries over from one band into another.
                    previous = null;
                    for(int t=0; t<pars.spettro.Timestamps.Length; t++)
                    {
                        var band = pars.bands[i];
                        // Only bands from the start of the low range to the end of the high range
                        // are tested. Each SetTonale call returns null when the band is outside
                        // its range or fails that range's threshold, so the first range that
                        // accepts the band decides.
                        if (band >= pars.lowFrequency.Start && band <= pars.highFrequency.End)
                        {
                            var current = SetTonale(pars, previous, i, t, band, pars.lowFrequency, pars.lowFrequencyThreshold)
                                ?? SetTonale(pars, previous, i, t, band, pars.mediumFrequency, pars.mediumFrequencyThreshold)
                                ??SetTonale(pars, previous, i, t, band, pars.highFrequency, pars.highFrequencyThreshold);
                            // A run is added once, when it starts. Later timestamps extend the
                            // same object inside SetTonale, and a failing timestamp yields null,
                            // which ends the run.
                            if(current is not null && previous is null)
                            {
                                retVal.TonaliSingole.Add(current);
                            }
                            previous = current;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This method does not rethrow, so after a failure callers receive the tones added
                // before it.
                log.Error(ex);
            }
            return retVal;
        }
        /// <summary>
        /// Runs GetToneBands on each timestamp's spectrum; every list in spettroMinimo must align
        /// index by index with bands.
        /// </summary>
        public ComponentiTonali FindTonali(Dictionary<DateTime, List<double>> spettroMinimo, List<double> bands)
        {
            var retVal = new ComponentiTonali();
            log.Debug("Begin");
            try
            {
                foreach (var ts in spettroMinimo.Keys)
                {
                    var bs = GetToneBands(bands, spettroMinimo[ts]);
                    _ = bs.Count;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw;
            }
            #region End
            log.Debug("End");
            #endregion
            return retVal;
        }
        /// <summary>
        /// Adds 3 dB for each confirmed tone whose DurataComplessiva is at least MinDurataPenalty.
        /// It adds another 3 dB when that tone has a non-daytime endpoint and a band at or below
        /// the low-frequency limit. Example with the default 500 Hz limit: a qualifying 200 Hz tone
        /// whose End IsDiurno reports outside OreDiurne, plus a daytime 1000 Hz tone, gives 3 + 3 +
        /// 3 = 9 dB.
        /// </summary>
        public double GetPenalty(ComponentiTonali tonali)
        {
            #region variables, begin
            double retVal = 0;
            log.Debug("Begin");
            #endregion
            try
            {
                foreach (var singolaTonale in tonali.TonaliSingole)
                {
                    #region Controllo la confermata
                    if (singolaTonale.Confermata)
                    {
                        #region verifico se la durata fa scattare Jpen
                        if (singolaTonale.DurataComplessiva >= tonali.MinDurataPenalty.TotalSeconds)
                        {
                            // 3 dB di imputazione a penalizzare
                            retVal += 3;

                            // A zero or negative LowFrequency on the input falls back to this
                            // instance's LOW_FREQUENCY.
                            var bassaFrequenza = 0 < tonali.LowFrequency ? tonali.LowFrequency : LOW_FREQUENCY;
                            // Se almeno uno degli estremi degli intervalli di attivazione del tonale
                            // è notturno, si applica la penalità per bassa frequenza
                            if (!singolaTonale.IntervalloAttivazione.Start.IsDiurno(OreDiurne)
                                || !singolaTonale.IntervalloAttivazione.End.IsDiurno(OreDiurne))
                            {
                                // The comparison is inclusive, so a tone exactly at the limit also
                                // gets the extra 3 dB.
                                if (singolaTonale.Band <= bassaFrequenza)
                                {
                                    retVal += 3;
                                }
                            }
                        }
                        #endregion

                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw;
            }
            #region End
            log.Debug("End");
            #endregion
            return retVal;
        }//GetPenalty
        #region GetIsofonicheStd
        /// <summary>
        /// Ottiene il profilo isofonico di tutte le frequenze.
        /// </summary>
        /// <param name="band">Banda di riferimento sulla quale calcalare l'isofonica</param>
        /// <param name="lpParameters">Parmetri per i calcoli</param>
        /// <param name="normativa">Normativa di riferimento</param>
        /// <returns>
        /// Isofoniche da 10 a 80 con chiave il livello dell'isofonica
        /// e valore le soglie per frequenza.
        /// </returns>
        public Dictionary<double,Dictionary<double,double>> GetIsofonicheStd(
            double band, 
            Dictionary<double, LpParameters> lpParameters, 
            PhonLevelNormative normativa)
        {
            log.Debug("Begin");
            var retVal = new Dictionary<double,Dictionary<double, double>>();
            try
            {
                // Curves are evaluated on the third-octave bands from Db.OctaveMeasureDoc, not on
                // caller-supplied bands.
                var frequenze = Db.OctaveMeasureDoc.GetThirdBands().ToList();
                // Each i from 10 to 80 in steps of 10, eight curves in all, is passed as the level
                // at band; the curve's phon value is derived from that level. Being distinct, the
                // keys never collide in Add.
                for (int i = 10; i <= 80; i+=10)
                {
                    var isofonicaParameters = new GetIsofonicaParameters(
                        frequenze,
                        i,
                        band,
                        lpParameters,
                        normativa);
                    retVal.Add(
                        i,
                        GetIsofonica(isofonicaParameters));
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw;
            }
            #region End
            log.Debug("End");
            #endregion
            return retVal;
        }
        /// <summary>
        /// Ottiene la singola isofonica. 
        /// Calcola il livello di loudness della banda di riferimento a partire dal valore
        /// di picco e, per ogni frequenza, il livello di pressione sonora corrispondente
        /// secondo la norma scelta.
        /// </summary>
        /// <param name="pars"></param>
        /// <returns>
        /// Soglie per frequenza; double.MinValue dove non calcolabili.
        /// </returns>
        public Dictionary<double, double> GetIsofonica(GetIsofonicaParameters pars)
        {
            // Every band starts at double.MinValue, which VerificaIsofonica treats as no value.
            // The map is returned with those entries untouched when the reference band has no
            // parameters, when its loudness is not a normal double, or when an exception is
            // logged.
            Dictionary<double, double> retVal = pars.bands.ToDictionary(
                b => b, 
                b => double.MinValue);
            try
            {
                if (pars.lpParameters.ContainsKey(pars.band))
                {
                    var LnWorstCase = GetLoudnessLevelFromSoundPressureLevel(
                        pars.picco,
                        pars.lpParameters[pars.band],
                        pars.normativa);
                    // IsNormal rejects NaN, infinities, zero and subnormal values. So a reference
                    // level that maps to exactly 0 phon also produces an all-MinValue curve.
                    if (double.IsNormal(LnWorstCase))
                    {
                        foreach (var bn in pars.bands)
                        {
                            if (pars.lpParameters.ContainsKey(bn))
                            {
                                // Bands without LpParameters keep MinValue.
                                retVal[bn] = GetSoundPressureLevelFromLoudnessLevel(
                                    LnWorstCase,
                                    pars.lpParameters[bn],
                                    pars.normativa);
                            }
                        }
                    }
                    
                }

            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return retVal;
        }
        /// <summary>
        /// Returns the ongoing tone, extended to timestamp t, or a new one when band b at t lies in
        /// frequenze and beats both neighbours by more than threshold; otherwise returns null. b
        /// must lie between 1 and Count-2.
        /// </summary>
        private SingolaTonale SetTonale(
            RicercaTonaliSurveyParameters pars,
            SingolaTonale tonale,
            int b,
            int t,
            double band,
            Intervallo<double> frequenze,
            double threshold)
        {
            SingolaTonale retVal = null;
            // The comparison is strict. Levels 40, 52, 45 with threshold 6 give differences 12 and
            // 7, so the band is tonal; with threshold 7, the 7 dB side fails.
            if (frequenze.Start <= band
                                            && band <= frequenze.End
                                            && pars.spettro.Values[t][b] - pars.spettro.Values[t][b - 1] > threshold
                                            && pars.spettro.Values[t][b] - pars.spettro.Values[t][b + 1] > threshold)
            {
                // Returning the passed object lets the caller's list entry grow in place.
                retVal = tonale;
                if(retVal is null)
                {
                    // A new tone starts and ends at timestamp t. ValoreSpicco stores the threshold
                    // truncated toward zero, so 6.8 becomes 6.
                    retVal = new SingolaTonale()
                    {
                        Band = band,
                        IntervalloAttivazione = new IntervalloDateTime()
                        {
                            Start = pars.spettro.Timestamps[t],
                            End = pars.spettro.Timestamps[t],
                        },
                        Metodo = MetodoCalcoloTonale.PerSurvayISO_1996_2_2017,
                        ValoreSpicco = (int)threshold,
                        FasceFrequenza = new List<Intervallo<double>>
                        {
                            pars.lowFrequency ,pars.mediumFrequency, pars.highFrequency
                        }
                    };
                }
                else
                {
                    // A tone found at a single timestamp keeps Start equal to End.
                    retVal.IntervalloAttivazione.End = pars.spettro.Timestamps[t];
                }
            }
            return retVal;
        }
        #endregion
        #endregion
        #region private methods
        /// <summary>
        /// Calcola le tonaliSingole all'interno dello spettro dei mianimi.
        /// </summary>
        /// <param name="bands">Frequeze.</param>
        /// <param name="spettroMinimo">Spettro si riferimento di tutto il periodo.</param>
        /// <returns></returns>
        private List<double> GetToneBands(List<double> bands, List<double> spettroMinimo)
        {
            log.Debug("Begin");
            var retVal = new List<double>();
            try
            {
                double previousLocal = double.NaN;
                for (int i = 0; i < bands.Count; i++)
                {
                    var frequenza = bands[i];
                    var spettro = spettroMinimo[i];
                    // A band qualifies when it lies in 20 to 20000 Hz and is at least 5 dB above
                    // the previous band. Unless it is the last band, it must also be at least 5 dB
                    // above the next one. The first band never qualifies because previousLocal is
                    // still NaN. Example: 40, 46, 40 around 1000 Hz gives 6 on both sides and is
                    // added.
                    if (!double.IsNaN(previousLocal) && frequenza >= 20 && frequenza <= 20000 && spettro - previousLocal >= 5)
                    {
                        if (i + 1 == bands.Count || spettro - spettroMinimo[i + 1] >= 5)
                        {
                            retVal.Add(frequenza);
                        }

                    }
                    // Updated for every band, including those outside 20 to 20000 Hz, so their
                    // levels still serve as the neighbour of the next band.
                    previousLocal = spettro;
                }

            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw;
            }
            #region End
            log.Debug("End");
            #endregion
            return retVal;
        }
        /// <summary>
        /// Trova il livello di loudness parire dal livello sonoro (in Phon).
        /// La normativa viene passata come parametro.
        /// </summary>
        /// <param name="Lp">Lp valore al picco</param>
        /// <param name="lpPar">Parametri per i calcoli</param>
        /// <param name="normativa">Normativa ISO.</param>
        /// <returns></returns>
        private static double GetLoudnessLevelFromSoundPressureLevel(
            double Lp, 
            LpParameters lpPar, 
            PhonLevelNormative normativa)
        {
            // A normative not listed leaves NaN, which GetIsofonica's IsNormal check turns into an
            // all-MinValue curve and RicercaTonali stores as Phon.
            double retVal=double.NaN;
            switch (normativa)
            {
                case PhonLevelNormative.ISO2003_226:
                    {
                        retVal = GetLN_226_2003(Lp, lpPar);
                        break;
                    }
                case PhonLevelNormative.ISO2023_226:
                    {
                        retVal = GetLN_226_2023(Lp, lpPar);
                        break;
                    }
                case PhonLevelNormative.Lkeq_nmedia_1987_655:
                    {
                        retVal = GetLN_226_1987(Lp, lpPar);
                        break;
                    }
            }
            return retVal;
        }
        /// <summary>
        /// Trova il livello di pressione sonora partendo da un livello di phon normalizzato.
        /// </summary>
        /// <param name="Ln">Valore in phon normalilzato</param>
        /// <param name="lpPar">Parametri per i calcoli</param>
        /// <param name="normativa">Normativa ISO.</param>
        /// <returns></returns>
        private static double GetSoundPressureLevelFromLoudnessLevel(double Ln,
            LpParameters lpPar, PhonLevelNormative normativa)
        {
            // A normative not listed returns 0 here, whereas the opposite conversion returns NaN.
            double retVal=0;
            switch (normativa)
            {
                case PhonLevelNormative.ISO2003_226:
                    {
                        retVal = GetLp_226_2003(Ln, lpPar);
                        break;
                    }
                case PhonLevelNormative.ISO2023_226:
                    {
                        retVal = GetLp_226_2023(Ln, lpPar);
                        break;
                    }
                case PhonLevelNormative.Lkeq_nmedia_1987_655:
                    {
                        retVal = GetLp_226_1987(Ln, lpPar);
                        break;
                    }
            }
            return retVal;
        }
        /// <summary>
        /// Normale ISO/226 2003 daPhon a LP (dB).
        /// </summary>
        /// <param name="Ln"></param>
        /// <param name="lpPar"></param>
        /// <returns></returns>
        private static double GetLp_226_2003(double Ln, LpParameters lpPar)
        {
            // Returns double.MinValue when Alfa_f is 0, avoiding the division, when the result is
            // NaN (for example from a negative logarithm argument), or when an exception is
            // logged.
            var retVal = double.MinValue;
            try
            {
                if (lpPar.Alfa_f != 0)
                {
                    var am = 0.00447 * (Math.Pow(10, 0.025 * Ln) - 1.15);
                    var tm = Math.Pow(0.4 * Math.Pow(10, (lpPar.Tf + lpPar.Lu) / 10 - 9), lpPar.Alfa_f);
                    var A = am + tm;
                    retVal = (10 / lpPar.Alfa_f) * Math.Log10(A) - lpPar.Lu + 94;
                    if (double.IsNaN(retVal))
                    {
                        retVal = double.MinValue;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return retVal;
        }
        /// <summary>
        /// Converts a level lf to phon for the 2023 normative by inverting GetLp_226_2023 step by
        /// step. It returns NaN when Alfa_f is 0 or when the logarithm argument left is not
        /// positive.
        /// </summary>
        private static double GetLN_226_2023(double lf, LpParameters lpPar)
        {
            double retVal = double.NaN;
            try
            {
                if (lpPar.Alfa_f != 0)
                {
                    var expbf = (0.3 - lpPar.Alfa_f);
                    var interno = Math.Pow(.4e-9, expbf);
                    var tf = (lpPar.Tf + lpPar.Lu) / 10;
                    var t = lpPar.Alfa_f * tf;
                    var tval = Math.Pow(10, t);
                    var lval = (lf + lpPar.Lu) / 10;
                    var l = lpPar.Alfa_f * lval;
                    var lvalv = Math.Pow(10, l);

                    var componenti = Math.Pow(10, 0.072);
                    var num = (lvalv - tval);
                    // Rearranges the forward formula: dividing the level term minus the Tf term by
                    // interno and adding 10^0.072 gives 10^(0.03·Ln), hence the factor 100/3.
                    var left = num / interno + componenti;
                    if (left > 0)
                    {
                        retVal = 100.0 / 3 * Math.Log10(left);
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return retVal;
        }
        private static double GetLp_226_2023(double Ln, LpParameters lpPar)
        {
            var retVal = double.NaN;
            try
            {
                var f1 = (lpPar.Tf + lpPar.Lu) / 10;
                var f2 = lpPar.Alfa_f * (f1);
                var pow = Math.Pow(10, f2);
                var I = Math.Pow(10, 0.03 * Ln) - Math.Pow(10, 0.072);

                var p1= Math.Pow(4e-10, 0.3 - lpPar.Alfa_f) * I;
                var m = p1 + pow;

                if (m>0)
                {
                    retVal = 10 / lpPar.Alfa_f * Math.Log10(m) - lpPar.Lu;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return retVal;
        }
        /// <summary>
        /// Level to phon for the 2003 normative; returns 0 when Alfa_f is 0. At Lp equal to Tf, A
        /// is exactly 0.005135; enough below Tf, A turns negative and the result becomes NaN, which
        /// GetIsofonica's IsNormal check rejects.
        /// </summary>
        private static double GetLN_226_2003(double Lp, LpParameters lpPar)
        {
            double retVal = 0;
            try
            {
                if (lpPar.Alfa_f != 0)
                {
                    var tf = Math.Pow(0.4 * Math.Pow(10, (Lp + lpPar.Lu) / 10 - 9), lpPar.Alfa_f);
                    var tfi = Math.Pow(0.4 * Math.Pow(10, (lpPar.Tf + lpPar.Lu) / 10 - 9), lpPar.Alfa_f);
                    var A = tf - tfi + 0.005135;
                    retVal = 40 * Math.Log10(A) + 94;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return retVal;
        }
        /// <summary>
        /// Level to phon for the 1987 normative; returns 0 when Alfa_f is 0. At Lf equal to Tf the
        /// numerator is zero, so the result is exactly 4.2.
        /// </summary>
        private static double GetLN_226_1987(double Lf, LpParameters lpPar)
        {
            double retVal = 0;
            try
            {
                if (lpPar.Alfa_f != 0)
                {
                    var den = 1 + lpPar.bf * (Lf - lpPar.Tf);
                    var num = (Lf - lpPar.Tf);
                    var ln = lpPar.Alfa_f * num / den;
                    retVal = 4.2 + ln;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return retVal;
        }
        /// <summary>
        /// Algebraic inverse of GetLN_226_1987. Solving Ln - 4.2 = Alfa_f·x/(1 + bf·x) for x = Lp -
        /// Tf gives x = ((Ln - 4.2)/Alfa_f)/(1 - (bf/Alfa_f)(Ln - 4.2)). For example, Ln = 4.2
        /// returns Tf.
        /// </summary>
        private static double GetLp_226_1987(double Ln, LpParameters lpPar)
        {
            var retVal = double.NaN;
            try
            {
                double den = 1 - (lpPar.bf / lpPar.Alfa_f) * (Ln - 4.2);
                retVal = lpPar.Tf + (Ln - 4.2) / lpPar.Alfa_f / den;
            }
            catch(Exception ex)
            {
                log.Error(ex);
            }
            return retVal;
        }
        /// <summary>
        /// Ritorna true se la isofonica calcolata conferma una tonale per lo spettro:
        /// nelle frequenze diverse dalla banda in oggetto nessun valore dello spettro
        /// dei minimi supera l'isofonica.
        /// </summary>
        /// <param name="isofonica">Key value list con la Key
        /// settata alla frequenza e il Valore che rappresenta 
        /// l'asse Y del punto che appartiene all'isofonica.</param>
        /// <param name="spettroDeiMinimi"></param>
        /// <param name="bands"></param>
        /// <param name="tsIndex"></param>
        /// <param name="band"></param>
        /// <returns></returns>
        private static bool VerificaIsofonica(
            Dictionary<double, double> isofonica
            , TimeHistory spettroDeiMinimi
            ,List<double> bands
            ,int tsIndex
            ,double band
            )
        {
            // Requires a positive curve value at the band itself, a timestamp index inside the
            // minima series, and at least two computed curve points, so there is at least one
            // other band to compare against.
            var retVal = isofonica.ContainsKey(band) && isofonica[band] > 0
                && tsIndex < spettroDeiMinimi.Timestamps.Length
                && isofonica.Where(iso=>iso.Value> double.MinValue).Count() > 1;
            if (retVal)
            {
                var arr = spettroDeiMinimi.Values[tsIndex];
                for (int i = 0; i < bands.Count; i++)
                {
                    var frequenza = bands[i];
                    if (isofonica.ContainsKey(frequenza))
                    {
                        // A single other band above the curve rejects the tone; bands whose curve
                        // value is MinValue are ignored. arr must follow the order of bands.
                        // Example: with the curve at 45 dB at 800 Hz and 47 dB in the minima
                        // there, the candidate is rejected.
                        if (arr[i] > isofonica[frequenza] && frequenza != band 
                            && isofonica[frequenza] > double.MinValue)
                        {
                            retVal = false;
                            break;
                        }
                    }
                }            
            }
            return retVal;
        }
        #endregion
    }
}
