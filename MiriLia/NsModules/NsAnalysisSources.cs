/*
 * Finds the time intervals in which a noise source is active from stored time series, and computes
 * that source's acoustic levels. GetSources either runs a threshold search or uses the time filter
 * directly, then wraps the resulting intervals in a new Sorgente. The threshold search can be
 * absolute, relative to a reference series, or per band, and it can be refined around each peak
 * and checked against background noise. SetLivelli loads the samples inside a source's intervals,
 * drops masked ones and fills the Sorgente's Livelli dictionary with Leq, SEL, min/max, count and
 * percentiles. CalcolaLivelloCorretto calls CalcolaLivelloAmbientale, which calls SetLivelli, so
 * results are written into the Sorgente passed in and replace earlier entries under the same key.
 */
using Raven.Client.Documents.BulkInsert;
using Raven.Client.Documents.Commands.Batches;
using Raven.Client.Documents.Commands;
using Raven.Client.Documents.Linq.Indexing;
using Raven.Client.Documents.Operations.TimeSeries;
using Raven.Client.Documents.Session.TimeSeries;
using Raven.Client.Documents.Session;
using Raven.Client.Documents.Smuggler;
using Raven.Client.Documents;
using Raven.Client.ServerWide.Operations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsUtility;

namespace MiriLia.NsModules;

/// <summary>
/// The log object used throughout comes from the base class; the two fields below are only read,
/// never reassigned.
/// </summary>
public class NsAnalysisSources : BaseLogged, IAnalysisSources
{
    #region fields
    /// <summary>
    /// Maps a lowercase prefix to the label LeqLabel returns, e.g. "lfmx_a" gives "LFeq";
    /// FirstOrDefault takes the first prefix that matches, so the order of entries decides ties.
    /// </summary>
    private (string, string)[] _parametersLeq = { ("leqs", "Leq"), ("lfmx", "LFeq"), ("limx", "LIeq"), ("lsmx", "LSeq") };
    /// <summary>
    /// Length passed to IntervalloDateTime.AddRumore for every noise interval that AddRumore
    /// builds.
    /// </summary>
    TimeSpan ventiSec = TimeSpan.FromSeconds(20);
    #endregion

    #region public methods

    /// <summary>
    /// Returns an empty string for a null or empty name, or when nothing matches. Example: "LIMX1"
    /// lowercases to "limx1", matches the prefix "limx" and yields "LIeq".
    /// </summary>
    public string LeqLabel(string? parameter)
    {
        string ret = string.Empty;
        string lower = parameter?.ToLower();
        if (!string.IsNullOrEmpty(lower))
        {
            var tup = _parametersLeq.FirstOrDefault(p => lower.StartsWith(p.Item1));
            // A default tuple has both items null, so this check separates a real prefix match
            // from no match.
            if (tup.Item1 != null || tup.Item2 != null)
            {
                ret = tup.Item2;
            }
            else if (Regex.Match(lower, @"l\(?.\)?eq*(.)*")?.Success == true)
            {
                // Names that only fit the generic pattern, such as "l(a)eq", fall back to the
                // "leqs" entry and so get the label "Leq".
                tup = _parametersLeq.FirstOrDefault(p => "leqs".StartsWith(p.Item1));
                if (tup.Item1 != null || tup.Item2 != null)
                {
                    ret = tup.Item2;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// True when the lowercase name contains "l", then optionally one character in parentheses (or
    /// any one character), then "e", or when it contains "leqs". The regex is not anchored, so the
    /// pattern may appear anywhere in the name, e.g. "laeq_1" matches.
    /// </summary>
    public bool EnableLeq(string? parameter, double periodo)
    {
        bool enableLeq = false;
        if (!string.IsNullOrEmpty(parameter))
        {
            var lower = parameter.ToLower();
            enableLeq = (Regex.Match(lower, @"l\(?.\)?eq*")?.Success == true);
            if (!enableLeq)
            {
                enableLeq = (Regex.Match(lower, @"leqs")?.Success == true);
            }
        }
        return enableLeq;
    }

    /// <summary>
    /// Builds a Sorgente whose Id is docId plus a new Guid, so every call gives a distinct id.
    /// Returns null when an exception is caught and logged.
    /// </summary>
    public Sorgente GetSources(string? docId, SourceParameters pars)
    {
        log.Debug("Begin");
        Sorgente ret = null;
        try
        {
            // An empty time filter becomes one interval spanning every representable date, so the
            // searches below see the whole measure.
            var filtroTime = pars.FiltroTime.Count > 0 ? pars.FiltroTime :
                [new() { Start = DateTime.MinValue, End = DateTime.MaxValue }];

            SorgenteResult sorgente;
            // Since && binds tighter than ||, the threshold path runs when an activation threshold
            // with non-zero Start is set, or when per-band thresholds exist; otherwise the filter
            // intervals themselves become the source.
            if (pars.SoglieAttivazione != null && pars.SoglieAttivazione.Start != 0 ||
                pars.BandsParameters?.SoglieSuBanda?.Count > 0)
            {
                // The threshold search reads the time filter from pars.
                pars.FiltroTime = filtroTime;
                TimeSeriesDetails tsList = null;
                // Samples the caller has already loaded are reused; otherwise the main measure is
                // read for the filter intervals.
                var tsEntries = pars.MisuraPrincipaleCaricata?.Count > 0
                    ? pars.MisuraPrincipaleCaricata
                    : TimeSerie.GetTimeHistoryByDocId5(docId, pars.MisuraPrincipale, filtroTime);
                if (!string.IsNullOrEmpty(pars.MisuraRiferimento))
                {
                    // With a reference measure both series are read again per filter interval, and
                    // the thresholds then apply to the main-minus-reference difference.
                    sorgente = FiltraPerSoglieRelative(GetTimeSerieFiltrata(docId, pars, filtroTime, tsList).Values, pars);
                }
                else
                {
                    sorgente = FiltraPerSoglieAssolute(tsEntries, pars);
                }
            }
            else
            {
                sorgente = GetSorgenteTemporale(pars);
            }
            if (sorgente != null)
            {
                // Intervals are put in Start <= End order before being stored, and Version starts
                // at 1.
                ret = new Sorgente()
                {
                    Id = docId + "_" + Guid.NewGuid(),
                    Parameters = pars,
                    Name = pars.SorgenteName,
                    Description = pars.ToString(),
                    Intervalli = sorgente.IntervalliRaddrizzati(),
                    Version = 1
                };
            }
        }
        catch (Exception ex)
        {
            // The exception is not rethrown, so callers get a null result instead of an exception.
            log.Error(ex);
        }
        log.Debug($"End - {ret?.Name}");
        return ret;
    }

    /// <summary>
    /// Computes every level of par.parameter for source par.s and returns a duration. Without Leq,
    /// this is the sum of the valid interval lengths minus one period per masked sample: three
    /// 10-minute intervals with 120 masked samples at 1000 ms give 30 − 2 = 28 minutes. When Leq is
    /// computed, the returned value is the source's DurataComplessiva as set by EnergiaComplessiva.
    /// periodo is used as milliseconds.
    /// </summary>
    public TimeSpan SetLivelli(SetLivelliParameters par)
    {
        // Returns one sample array per interval, and through the out argument the intervals that
        // were actually valid; a null fasce is passed as an empty list.
        var serie = par.s.GetIntervalliSerie(par.parameter, par.parameterName, par.fasce ?? [], out var intervalliValidi, par.unisciIntervalli, par.loadedSerie);
        TimeSpan durataTot = TimeSpan.Zero;
        intervalliValidi.ForEach(i =>
        {
            durataTot = durataTot.Add(i.End - i.Start);
        });

        if (serie?.Count > 0)
        {
            // The arrays are sized for all samples and trimmed after masked ones are dropped.
            int numCampioni = serie.Sum(s => s.Length);
            par.s.NumCampioni = numCampioni;
            DateTime[] timestamps = new DateTime[numCampioni];
            double[][] values = new double[numCampioni][];

            int iEsclusi = 0, iValidi = 0;
            // Counts the intervals that gave at least one sample; this count is stored later under
            // N.
            int nSerieNonEmpty = serie.Count(serie => serie.Length != 0);
            foreach (var intervallo in serie)
            {
                for (int i = 0; i < intervallo.Length; i++)
                {
                    // Samples inside a mask are skipped, and the kept ones are packed at the front
                    // of the arrays in their original order.
                    if (IntervalloDateTime.PointIn(par.maschere, intervallo[i].Timestamp, false))
                    {
                        iEsclusi++;
                        continue;
                    }
                    TimeSeriesEntry val = intervallo[i];
                    timestamps[iValidi] = val.Timestamp;
                    values[iValidi] = val.Values;
                    iValidi++;
                }
            }
            if (iEsclusi > 0)
            {
                // Trims the unused tail so the arrays hold exactly iValidi samples; values is
                // resized to the new timestamps length so the two stay aligned index by index.
                Array.Resize(ref timestamps, timestamps.Length - iEsclusi);
                Array.Resize(ref values, timestamps.Length);
                // Each excluded sample counts as one period, e.g. 120 samples at 1000 ms remove 2
                // minutes from durataTot.
                TimeSpan esclusi = TimeSpan.FromMilliseconds(par.periodo * iEsclusi);
                durataTot = durataTot.Subtract(esclusi);
            }
            // Kept samples times period, e.g. 1680 samples at 1000 ms give 28 minutes.
            // DurataComplessiva is set here so the levels have a duration even without Leq;
            // EnergiaComplessiva replaces it when it runs.
            par.s.DurataAttivazioneNelPeriodo = TimeSpan.FromMilliseconds(timestamps.Length * par.periodo);
            par.s.SetDurataComplessiva(TimeSpan.FromMilliseconds(timestamps.Length * par.periodo));

            var spettriMedi = new Dictionary<SpettriMediEnum, List<(DateTime, double, int)>>();
            // With bands, the per-frequency minimum and maximum spectra come from SpettriMedi;
            // without bands the empty dictionary makes GetMinMax use the first value of each
            // sample.
            if (par.bands!=null)
            {
                spettriMedi = SpettriMedi.GetSpettri(par.bands, timestamps, values, par.um, par.maschere);
            }
            // Drops any earlier levels for this parameter so the Add calls below cannot hit a
            // duplicate key.
            if (par.s.Livelli.ContainsKey(par.parameter)) par.s.Livelli.Remove(par.parameter);
            par.s.Livelli.Add(par.parameter, new Dictionary<LivelliSorgente, List<object>>());
            par.s.SetIstanteInizialeEFinale(par.fasce);
            
            var ts = new TimeHistory { Timestamps = timestamps, Values = values };
            var minMax = GetMinMax(par.s, par.parameter, ts, spettriMedi);

            // Leq is computed when the caller asks for it or when the parameter name looks like an
            // equivalent level (see EnableLeq).
            if (par.enableLeq || EnableLeq(par.parameterName, par.periodo))
            {
                // Passes the series already loaded, so EnergiaComplessiva does not read them
                // again; masks are then applied there as durations.
                var leq = GetLeq(par.s, par.parameter, par.parameterName, intervalliValidi, par.maschere, TimeSpan.FromMilliseconds(par.periodo), serie, par.bands);
                par.s.Livelli[par.parameter].Add(LivelliSorgente.Leq, leq);
                par.s.Livelli[par.parameter].Add(LivelliSorgente.LeqSel, GetSel(par.s, leq));
                // After GetLeq, DurataComplessiva holds the net duration computed by
                // EnergiaComplessiva, and that becomes the returned value.
                durataTot = par.s.DurataComplessiva;

                // durataCalcolo spreads the Leq over a longer reference time; GetLeqSpalmato shows
                // the formula.
                if (par.durataCalcolo != null)
                {
                    var leqSpalmato = GetLeqSpalmato(par.s, leq, (TimeSpan)par.durataCalcolo);
                    par.s.Livelli[par.parameter].Add(LivelliSorgente.LeqSpalmato, leqSpalmato);
                    par.s.Livelli[par.parameter].Add(LivelliSorgente.LeqSpalmatoSel, GetSel(par.s, leqSpalmato));
                }
            }
            // Lmax, Lmin and their timestamps are stored even when no Leq is computed; N is stored
            // as a one-element list.
            par.s.Livelli[par.parameter].Add(LivelliSorgente.Lmax, minMax.Item2);
            par.s.Livelli[par.parameter].Add(LivelliSorgente.Lmin, minMax.Item1);
            par.s.Livelli[par.parameter].Add(LivelliSorgente.LmaxDateTime, minMax.Item4);
            par.s.Livelli[par.parameter].Add(LivelliSorgente.LminDateTime, minMax.Item3);
            par.s.Livelli[par.parameter].Add(LivelliSorgente.N, [nSerieNonEmpty]);
            
            // Must run after the Livelli entry for par.parameter has been created above, because
            // it adds to that entry.
            LivelliPercentili(par, timestamps, values);
        }
        else
        {
            // With no samples no Livelli entry is created for the parameter;
            // CalcolaLivelloAmbientale checks for that entry before it reads Leq.
            par.s.SetDurataComplessiva(new TimeSpan());
        }
        return durataTot;
    }

    /// <summary>
    /// Builds a probability distribution of the kept samples with class width 1, derives the
    /// requested percentiles from it, and stores them as a one-element list under Lpercentili. Does
    /// nothing when no percentiles are requested.
    /// </summary>
    private static void LivelliPercentili(SetLivelliParameters par, DateTime[] timestamps, double[][] values)
    {
        if (par.percentili != null)
        {
            var ts = new TimeHistory { Timestamps = timestamps, Values = values };

            var stats = new NsStatisticsAnalysis();
            var parsAStats = new StatisticParameters()
            {
                Percentili = par.percentili,
                ClassRange = 1m,
                TimeHistories = new List<TimeHistory> { ts }
            };
            var prob = stats.DistribuzioneProbabilità(parsAStats, par.s, string.Empty);
            var percentili = stats.CalcoloPercentili(parsAStats, prob, par.s, string.Empty);

            par.s.Livelli[par.parameter].Add(LivelliSorgente.Lpercentili, [percentili.Percentili]);
        }
    }

    /// <summary>
    /// La Durata di attivazione nel periodo non è la durata effettiva dell'intervallo preso in considerazione nel calcolo.
    /// </summary>
    /// <returns>LA</returns>
    public double CalcolaLivelloAmbientale(CalcolaLivelloAmbientaleParameters pars)
    {
        // Stays 0 when there is no source, when neither a slot nor a measure duration is given, or
        // when the source got no samples. Exceptions are logged and rethrown.
        double livelloResiduo = 0;
        log.Debug("Begin");
        try
        {
            if (pars.Sorgente != null && (pars.Fo != null || pars.DurataMisura != null))
            {
                // The slot name keys LivelloAmbientale; without a slot the key is the empty
                // string.
                var fascia = pars.Fo?.Name ?? "";
                var parameterId = pars.Md.Id ?? pars.Md.metadata.id;
                // SetLivelli fills the source's levels for this single slot; its returned duration
                // is stored next to LA as the duration in the period.
                pars.DurataNelPeriodo = SetLivelli(
                    new SetLivelliParameters(pars.Sorgente, pars.Md.parameter, parameterId, pars.Md.period, UnitàDiMisura.dB,
                    pars.Maschere, null, [pars.Fo], pars.UnisciIntervalli, null, pars.LoadedSerie, false, pars.Percentili));
                // Goes on only if levels were stored under parameterId.
                if (pars.Sorgente.Livelli?.ContainsKey(parameterId) == true)
                {
                    if (pars.Sorgente.LivelloAmbientale.ContainsKey(fascia))
                    {
                        // Removed first so the Add below does not throw when the same slot is
                        // computed again.
                        pars.Sorgente.LivelloAmbientale.Remove(fascia);
                    }

                    // The reference duration is the slot's Durata when a slot is given, otherwise
                    // the measure duration in ticks.
                    var durataSorgente = pars.Fo != null ? ((TimeSlot)pars.Fo).Durata : pars.DurataMisura.Value.Ticks;
                    if (durataSorgente > 0)
                    {
                        // LA = Leq + 10·log10(DurataSorgente / reference). A source with Leq 70
                        // dB, active 30 minutes of a 60-minute reference, gives 70 + 10·log10(0.5)
                        // ≈ 67 dB. Only the first Leq value is used.
                        livelloResiduo = (double)pars.Sorgente.Livelli[parameterId][LivelliSorgente.Leq][0] + 10 * Math.Log10((double)pars.DurataSorgente.Ticks / durataSorgente);
                        pars.Sorgente.LivelloAmbientale.Add(fascia, (livelloResiduo, pars.DurataNelPeriodo));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log.Error(ex);
            throw;
        }
        log.Debug($"End LA={livelloResiduo}");
        return livelloResiduo;
    }

    public RiepilogoLivelliAmbientali CalcolaLivelloCorretto(CalcolaLivelloCorrettoParameters pars)
    {
        // Computes LA through CalcolaLivelloAmbientale, then LC = LA + Ki + Kt + Kb + kb, stored
        // per slot in LivelloCorretto. Exceptions are logged and rethrown.
        var ret = new RiepilogoLivelliAmbientali();
        log.Debug("Begin");
        try
        {
            if (pars.s != null)
            {
                var fascia = pars.fo?.Name ?? "";
                var parLaneg = new CalcolaLivelloAmbientaleParameters(pars.s, pars.md, pars.fo, pars.durataSorgente,
                    pars.maschere, pars.durataMisura, pars.unisciIntervalli, pars.loadedSerie, pars.percentili);
                
                ret.LA = CalcolaLivelloAmbientale(parLaneg);

                if (pars.s.Livelli?.Count > 0)
                {
                    ret.DurataNelPeriodo = parLaneg.DurataNelPeriodo; // Durata sorgente nella fascia di appartenenza
                    // LAeq is the first value of the Leq list of the first parameter in Livelli.
                    ret.LAeq = (double)pars.s.Livelli.First().Value[LivelliSorgente.Leq].First();
                    // Correction for a partial active time, set only when bonusTempoParziale is
                    // on: 10 minutes of activity gives −5, 40 minutes gives −3, 90 minutes gives
                    // 0.
                    int kb = !pars.bonusTempoParziale ? 0
                        : pars.s.DurataComplessiva <= TimeSpan.FromMinutes(15) ? -5
                        : pars.s.DurataComplessiva <= TimeSpan.FromMinutes(60) ? -3 : 0;
                    // Penalty is read as LimitiEPenalitàImpulsi so its slot name can be compared
                    // with this slot.
                    ret.Impulsi = pars.s.Impulsi?.FirstOrDefault(i => ((LimitiEPenalitàImpulsi)i.Penalty)?.NomeFascia == fascia);
                    
                    // LA is stored for a slot only when its reference duration was positive;
                    // otherwise LC is not computed or stored.
                    if (pars.s.LivelloAmbientale.ContainsKey(fascia))
                    {
                        // Only a confirmed tonal component in this slot counts toward Kt and Kb.
                        ret.Tonale = pars.s.Tonali?.TonaliSingole?.FirstOrDefault(ts => ts.FasciaOrariaName == pars.fo?.Name && ts.Confermata);
                        // The impulse penalty is 0 when no impulse record or penalty applies to
                        // this slot.
                        ret.Ki = ret.Impulsi?.Penalty?.Penalità ?? 0;
                        ret.Kt = 0;
                        ret.Kb = 0;
                        if (ret.Tonale != null)
                        {
                            ret.Kt = pars.normativa.PenaltyTonale.Kt;
                            // The low-frequency penalty is added only at night (DM 16/3/1998), when the
                            // confirmed tone's band is at or below the norm's low-frequency threshold.
                            ret.Kb = ret.Tonale.Band <= pars.normativa.PenaltyTonale.SogliaBassaFrequenza && pars.fo?.Diurna == false ? pars.normativa.PenaltyTonale.Kb : 0;
                        }
                        // Example: LA 60, Ki 3, Kt 3, Kb 0 and kb −3 give LC 63.
                        ret.LC = pars.s.LivelloAmbientale[fascia].La + ret.Ki + ret.Kt + ret.Kb + kb;
                        // Replaced rather than added twice, so repeated calls for a slot keep only
                        // the latest LC.
                        if (pars.s.LivelloCorretto.ContainsKey(fascia))
                        {
                            pars.s.LivelloCorretto.Remove(fascia);
                        }
                        pars.s.LivelloCorretto.Add(fascia, ret.LC);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log.Error(ex);
            throw;
        }
        log.Debug($"End LC={ret.LC}");
        return ret;
    }

    /// <summary>
    /// Sums the energy of the samples interval by interval through NsAnalysisBase.SommaLogaritmica,
    /// which returns one total per band, or a single total without bands. The sample step comes
    /// back in dt. serie[i] must belong to intervalli[i]. As a side effect, the source's
    /// DurataComplessiva is set to the net duration over all intervals.
    /// </summary>
    public List<double> EnergiaComplessiva(Sorgente s, string parameter, string parameterName, List<IntervalloDateTime> intervalli,
        List<IntervalloDateTime> maschere, TimeSpan period, out TimeSpan dt,
        List<TimeSeriesEntry[]> serie = null, List<double> bands = null)
    {
        dt = new TimeSpan();
        // Starts from a single zero accumulator; SommaLogaritmica takes the running totals and
        // returns them updated.
        var ret = new List<double> { 0 };
        var serieTot = new TimeSpan();

        if (serie == null)
        {
            serie = TimeSerie.GetAllByDocId4(parameter, parameterName, intervalli, maschere: maschere);
            // The loaded samples already leave out the masked ones, so the loop applies no masks
            // (the caller's mask list is left as it is).
            maschere = null;
        }
        for (int i = 0; i < intervalli.Count; ++i)
        {
            var intervallo = intervalli[i];
            var intervalloSerie = serie[i];

            // Masked time inside this interval is subtracted as a duration rather than by dropping
            // samples.
            var durataMaschere = maschere != null ? IntervalloDateTime.DurataMaschere(maschere, intervallo) : TimeSpan.Zero;

            // Net duration = samples × period − masked time: 600 samples at 1 s with 60 s masked
            // give 540 s.
            var serieNetta = (period * intervalloSerie.Length - durataMaschere);
            // Sample count minus the masked time expressed in samples, 600 − 60000/1000 = 540; the
            // division is floating-point, so n is a double.
            var n = intervalloSerie.Length - ((int)durataMaschere.TotalMilliseconds / period.TotalMilliseconds);

            serieTot += serieNetta;
            if (n > 0)
            {
                // dt is the net duration per effective sample, which equals the period when masks
                // cover whole periods; the last interval with samples decides the value returned.
                dt = serieNetta / n;
                ret = NsAnalysisBase.SommaLogaritmica(new TimeHistory
                {
                    Timestamps = intervalloSerie.Select(e => e.Timestamp).ToArray(),
                    Values = intervalloSerie.Select(e => e.Values).ToArray()
                }, ret, bands, maschere);
            }
        }
        // Set after the loop; GetLeq divides by this duration.
        s.SetDurataComplessiva(serieTot);
        return ret;
    }

    /// <summary>
    /// Leq per band = 10·log10(energy × dt / total duration). An energy total of 3.6e9 with dt of 1
    /// s over 3600 s gives 1e6, which is 60 dB.
    /// </summary>
    public List<object> GetLeq(Sorgente s, string parameter, string parameterName, List<IntervalloDateTime> intervalli,
        List<IntervalloDateTime> maschere, TimeSpan period, List<TimeSeriesEntry[]> entries, List<double> bands)
    {
        var energiaComplessiva = EnergiaComplessiva(s, parameter, parameterName, intervalli, maschere, period, out var dt, entries, bands);

        var leq = new List<object>();
        foreach (var l in energiaComplessiva)
        {
            // With a zero total duration nothing is added, and the result is an empty list.
            if (s.DurataComplessiva.TotalMilliseconds > 0)
                leq.Add(l * (dt / s.DurataComplessiva));
        }
        // A zero energy maps to 0 instead of to the logarithm of 0.
        return leq.Select(v => (double)v != 0 ? (object)(10 * Math.Log10((double)v)) : (object)0).ToList();
    }

    /// <summary>
    /// Computes the levels of one interval cut from a whole measure: weighted Leq, min and max with
    /// their times, SEL and sample count. Returns an empty dictionary for null inputs, an empty
    /// measure or a collapsed interval.
    /// </summary>
    public Dictionary<LivelliSorgente, object> GetLivelliPerIntervallo(IntervalloDateTime intervallo, TimeHistory misuraIntera)
    {
        var ret = new Dictionary<LivelliSorgente, object>();
        var durataIntervallo = TimeSpan.Zero;
        if (intervallo != null && misuraIntera != null &&
            misuraIntera.Timestamps?.Length > 0 && !intervallo.Collapsed)
        {
            durataIntervallo = intervallo.End - intervallo.Start;
            var ts = misuraIntera.Filtra(intervallo);
            if (ts?.Count > 1)
            {
                // The sample step is taken from the first two timestamps, so the filtered series
                // needs at least two samples; with fewer there are no levels.
                var dt = ts.Timestamps[1] - ts.Timestamps[0];
                var energia = new List<double> { 0 };
                energia = NsAnalysisBase.SommaLogaritmica(ts, energia, null, null);
                // Dividing by the full interval length rather than by the sampled time means gaps
                // inside the interval lower the Leq.
                var leqEnergetico = energia[0] * dt / durataIntervallo;
                var leq = 10 * Math.Log10(leqEnergetico);
                ret.Add(LivelliSorgente.LeqPond, leq);
                (double Lmin, double Lmax, DateTime Tlmin, DateTime Tlmax) minMaxLinLir = ts.GetMinMaxValues();
                ret.Add(LivelliSorgente.Lmax, minMaxLinLir.Lmax);
                ret.Add(LivelliSorgente.LmaxDateTime, minMaxLinLir.Tlmax);
                ret.Add(LivelliSorgente.Lmin, minMaxLinLir.Lmin);
                ret.Add(LivelliSorgente.LminDateTime, minMaxLinLir.Tlmin);
                // SEL adds 10·log10 of the interval length in seconds, so Leq 60 over 100 s gives
                // 80.
                ret.Add(LivelliSorgente.LeqSel, leq + 10 * Math.Log10(durataIntervallo.TotalSeconds));
                ret.Add(LivelliSorgente.NumCampioni, ts.Timestamps.Length);
            }
        }
        return ret;
    }

    #endregion

    #region private methods and classes
    /// <summary>
    /// Reads the main and reference measures for each filter interval. The first read becomes the
    /// result, and each later read has its entries appended: the array grows with Array.Resize and
    /// the new entries are copied in at offset n.
    /// </summary>
    private static TimeSeriesDetails GetTimeSerieFiltrata(string docId, SourceParameters pars, List<IntervalloDateTime> filtroTime, TimeSeriesDetails ts)
    {
        foreach (var filtro in filtroTime)
        {
            var tTs = TimeSerie.GetAllByDocId(docId, pars?.MisuraPrincipale.ToString(), filtro.Start, filtro.End, pars.MisuraRiferimento);
            if (ts == null)
                ts = tTs;
            else
            {
                var n = ts.Values.FirstOrDefault().Value.FirstOrDefault().Entries.Length;
                var m = tTs.Values.FirstOrDefault().Value.FirstOrDefault().Entries.Length;
                Array.Resize(ref ts.Values.FirstOrDefault().Value.FirstOrDefault().Entries, n + m);
                Array.Copy(tTs.Values.FirstOrDefault().Value.FirstOrDefault().Entries, 0, ts.Values.FirstOrDefault().Value.FirstOrDefault().Entries, n, m);
            }
        }
        return ts;
    }

    /// <summary>
    /// The filter intervals become the source directly: each gets a new Id and, when CalcolaRumore
    /// is set, its nearby noise intervals. The list is pars.FiltroTime itself, so these changes
    /// happen in place.
    /// </summary>
    private SorgenteResult GetSorgenteTemporale(SourceParameters pars)
    {
        var ret = new SorgenteResult
        {
            Intervalli = pars.FiltroTime,
        };
        foreach (IntervalloDateTime i in ret.Intervalli)
        {
            i.Id = Guid.NewGuid().ToString();
            if (pars.CalcolaRumore)
                i.Rumore = AddRumore(i.Start, i.End, i.Id);
        }
        return ret;
    }

    /// <summary>
    /// Holds the intervals that a search produces before they are wrapped in a Sorgente.
    /// </summary>
    protected class SorgenteResult
    {
        public List<IntervalloDateTime> Intervalli { get; set; } = new List<IntervalloDateTime>();

        /// <summary>
        /// Swaps Start and End where they are reversed; this changes the interval objects
        /// themselves, which are then returned in a new list.
        /// </summary>
        public List<IntervalloDateTime> IntervalliRaddrizzati()
        {
            var ret = new List<IntervalloDateTime>();
            foreach (IntervalloDateTime i in Intervalli)
            {
                if (i.Start > i.End)
                {
                    var tmp = i.Start;
                    i.Start = i.End;
                    i.End = tmp;
                }
                ret.Add(i);
            }
            return ret;
        }
    }

    /// <summary>
    /// With per-band spectra, each list holds one value or timestamp per frequency. Otherwise each
    /// list holds a single value taken from the first channel. The MaxValue and MinValue starting
    /// values are replaced by data; if no sample lowered the minimum, both levels become 0 while
    /// the timestamps keep their starting values.
    /// </summary>
    private static (List<object> Lmin, List<object> Lmax, List<object> TLmin, List<object> TLmax) GetMinMax(Sorgente s, string parameter, TimeHistory entries,
        Dictionary<SpettriMediEnum, List<(DateTime Timestamp, double Value, int durata)>> spettriMedi)
    {
        var ret = (
            new List<object> { double.MaxValue },
            new List<object> { double.MinValue },
            new List<object> { DateTime.MaxValue },
            new List<object> { DateTime.MinValue }
        );
        if (spettriMedi?.Count > 0)
        {
            ret.Item1 = spettriMedi[SpettriMediEnum.SpettroMinimoPerFrequenza].Select(m => (object)m.Value).ToList();
            ret.Item3 = spettriMedi[SpettriMediEnum.SpettroMinimoPerFrequenza].Select(m => (object)m.Timestamp).ToList();
            ret.Item2 = spettriMedi[SpettriMediEnum.SpettroMassimoPerFrequenza].Select(m => (object)m.Value).ToList();
            ret.Item4 = spettriMedi[SpettriMediEnum.SpettroMassimoPerFrequenza].Select(m => (object)m.Timestamp).ToList();
        }
        else
        {
            if (entries?.Count > 0)
            {
                ret = GetMinMaxSingle(entries, ret);
            }
            if ((double)ret.Item1[0] == double.MaxValue)
            {
                ret.Item1[0] = 0;
                ret.Item2[0] = 0;
            }
        }
        return ret;
    }

    /// <summary>
    /// Scans the first value of each sample. The strict comparisons keep the earliest timestamp of
    /// each extreme. prev is overwritten only by a lower minimum or a higher maximum, and because
    /// the lists are the same objects as prev's, prev changes too.
    /// </summary>
    private static (List<object> Lmin, List<object> Lmax, List<object> TLmin, List<object> TLmax) GetMinMaxSingle(TimeHistory entries,
        (List<object> Lmin, List<object> Lmax, List<object> TLmin, List<object> TLmax) prev)
    {
        var ret = (prev.Item1, prev.Item2, prev.Item3, prev.Item4);
        if (entries != null)
        {
            if (entries.Timestamps?.Length > 0)
            {
                double lmin = double.MaxValue, lmax = double.MinValue;
                DateTime tLmin = DateTime.MinValue, tLmax = DateTime.MinValue;
                for (int i = 0; i < entries.Timestamps.Length; ++i)
                {
                    if (entries.Values[i][0] < lmin)
                    {
                        lmin = entries.Values[i][0];
                        tLmin = entries.Timestamps[i];
                    }
                    if (entries.Values[i][0] > lmax)
                    {
                        lmax = entries.Values[i][0];
                        tLmax = entries.Timestamps[i];
                    }
                }
                if (lmin < (double)prev.Item1[0])
                {
                    ret.Item1[0] = lmin;
                    ret.Item3[0] = tLmin;
                }
                if (lmax > (double)prev.Item2[0])
                {
                    ret.Item2[0] = lmax;
                    ret.Item4[0] = tLmax;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// SEL = Leq + 10·log10(duration in seconds), e.g. Leq 60 dB over 3600 s gives about 95.6 dB.
    /// Entries that are not doubles are skipped.
    /// </summary>
    private static List<object> GetSel(Sorgente s, List<object> leq)
    {
        var sel = new List<object>();
        foreach (var v in leq)
        {
            if (v is double d)
            {
                sel.Add(d + 10 * Math.Log10(s.DurataComplessiva.TotalSeconds));
            }
        }
        return sel;
    }

    /// <summary>
    /// Leq spread over t0: Leq + 10·log10(duration / t0). A 30-minute source at 70 dB spread over 8
    /// hours gives 70 + 10·log10(1800/28800) ≈ 58 dB. A zero Leq stays 0.
    /// </summary>
    private static List<object> GetLeqSpalmato(Sorgente s, List<object> leqsObj, TimeSpan t0)
    {
        var leqs = leqsObj.Select(o => o as double?).Where(o => o.HasValue).ToList();
        var ret = new List<object>();
        if (leqs?.Count > 0)
        {
            foreach (double? Leq in leqs)
            {
                ret.Add((Leq == 0) ? 0 : Leq.Value + 10 * Math.Log10(s.DurataComplessiva.TotalSeconds / t0.TotalSeconds));
            }
        }
        return ret;
    }

    #region soglie relative

    /// <summary>
    /// The thresholds apply to the excess of the main series over the reference series at the same
    /// instants, searched as with absolute thresholds.
    /// </summary>
    SorgenteResult FiltraPerSoglieRelative(Dictionary<string, List<Raven.Client.Documents.Operations.TimeSeries.TimeSeriesRangeResult>> tsList, SourceParameters pars)
    {
        // Reference values are indexed by timestamp, so main samples with no reference sample at
        // the same instant are dropped, and a repeated reference timestamp makes ToDictionary
        // throw. Main 72 dB against reference 65 dB gives 7.
        var riferimento = tsList[pars.MisuraRiferimento].SelectMany(r => r.Entries).ToDictionary(e => e.Timestamp, e => e.Values[0]);
        var differenza = tsList[pars.MisuraPrincipale].SelectMany(r => r.Entries).Where(e => riferimento.ContainsKey(e.Timestamp))
            .Select(e => new TimeSeriesEntry { Timestamp = e.Timestamp, Values = [e.Values[0] - riferimento[e.Timestamp]] });
        // The difference series is then searched exactly as an absolute series.
        return FiltraPerSoglieAssolute(TimeSerie.ToTimeHistory(pars.MisuraPrincipale, differenza, 0), pars);
    }
    #endregion

    /// <summary>
    /// Per-band thresholds take priority over the single-channel search. When SogliaEvento &gt; 0,
    /// each interval found is refined around its peak by FiltraEventi.
    /// </summary>
    protected SorgenteResult FiltraPerSoglieAssolute(TimeHistory entries, SourceParameters pars)
    {
        SorgenteResult ret;
        if (pars.BandsParameters?.SoglieSuBanda?.Count > 0)
        {
            ret = FiltraPerSoglieAssoluteSuBanda(entries, pars);
        }
        else
        {
            ret = FiltraPerSoglieAssoluteIntegral(entries, pars);
        }

        if (pars.SogliaEvento > 0)
        {
            ret = FiltraEventi(ret, entries, pars);
        }
        return ret;
    }

    /// <summary>
    /// For each interval, runs the search again inside it with both thresholds set to the
    /// interval's peak minus SogliaEvento. With EventoConnesso, the sub-interval that holds the
    /// peak is kept. Otherwise the sub-intervals are spanned from the first start to the last end,
    /// and the span is kept only if it lasts at least FiltroDurata.
    /// </summary>
    SorgenteResult FiltraEventi(SorgenteResult sorgente, TimeHistory entries, SourceParameters pars)
    {
        var ret = new SorgenteResult();
        var firstTs = entries.Timestamps[0];
        var lastTs = entries.Timestamps[entries.Timestamps.Length - 1];
        foreach (var intervallo in sorgente.Intervalli)
        {
            var th = entries.Filtra(intervallo);
            SourceParameters p = new(pars);
            // Example: a peak of 80 with SogliaEvento 10 sets both thresholds to 70; SogliaEvento
            // 0 on the copy stops the inner search from recursing into events.
            p.SoglieAttivazione.Start = p.SogliaDisattivazione = intervallo.Max - pars.SogliaEvento;
            p.SogliaEvento = 0;
            {
                // Noise intervals are built for each sub-interval. The duration filter is skipped
                // for unconnected events because the span is checked against FiltroDurata below
                // instead.
                var s = FiltraPerSoglieAssoluteIntegral(th, p, -1, null, true, entries, !pars.EventoConnesso);
                if (s?.Intervalli?.Count > 0)
                {
                    IntervalloDateTime candidateOk = null;
                    if (pars.EventoConnesso)
                    {
                        foreach (var tmpIntervallo in s.Intervalli)
                        {
                            if (tmpIntervallo.PointIn(intervallo.MaxTimestamp))
                            {
                                candidateOk = tmpIntervallo;
                                ret.Intervalli.Add(candidateOk);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Sorted with IntervalloDateTime.Comparison so that the first and last
                        // intervals give the span.
                        s.Intervalli.Sort(IntervalloDateTime.Comparison);
                        candidateOk = new IntervalloDateTime
                        {
                            Id = s.Intervalli[0].Id,
                            Start = s.Intervalli[0].Start,
                            End = s.Intervalli[s.Intervalli.Count - 1].End,
                            Rumore = AddRumore(s.Intervalli[0].Start, s.Intervalli[s.Intervalli.Count - 1].End, s.Intervalli[0].Id)
                        };
                        if (candidateOk.Durata >= pars.FiltroDurata)
                            ret.Intervalli.Add(candidateOk);
                    }
                    // With MinimaDifferenzaRumore > 0 the candidate must stand out from its noise
                    // intervals, or it is taken out again.
                    if (candidateOk != null && pars.MinimaDifferenzaRumore > 0)
                    {
                        // Check rumore di fondo
                        if (!VerificaRumoreDiFondo(candidateOk, entries, pars))
                            ret.Intervalli.Remove(candidateOk);
                    }
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Compares the Leq of the interval with the Leq of its first one or two noise intervals, and
    /// returns true when the difference exceeds MinimaDifferenzaRumore, e.g. 68 − 60 = 8 &gt; 6. A
    /// throwaway Sorgente carries the intervals, and GetLeq sets its duration. Without noise
    /// intervals the noise Leq stays 0.
    /// </summary>
    bool VerificaRumoreDiFondo(IntervalloDateTime nuovoIntervallo, TimeHistory th, SourceParameters pars)
    {
        var sorgente = new Sorgente() { Id = $"{Guid.NewGuid()}", Intervalli = new List<IntervalloDateTime> { nuovoIntervallo } };
        var thTmp = th.Filtra2(sorgente.Intervalli, false);
        TimeSeriesEntry[] ts0 = TimeSerie.TimeSeriesByTimeHistory(thTmp[0]);
        var Leq0 = GetLeq(sorgente, "", "", sorgente.Intervalli, null, TimeSpan.FromMilliseconds(th.Period), [ts0], null);
        double leq0 = 0;
        if (Leq0?.Count == 1 && Leq0[0] is double leqd0)
        {
            leq0 = leqd0;
        }
        double leq1 = 0;
        if (nuovoIntervallo.Rumore?.Length >= 1)
        {
            sorgente.Intervalli = [nuovoIntervallo.Rumore[0]];
            if (nuovoIntervallo.Rumore?.Length >= 2)
                sorgente.Intervalli.Add(nuovoIntervallo.Rumore[1]);
            thTmp = th.Filtra2(sorgente.Intervalli, false);
            var ts1 = thTmp.Select(TimeSerie.TimeSeriesByTimeHistory).ToList();
            var Leq1 = GetLeq(sorgente, "", "", sorgente.Intervalli, null, TimeSpan.FromMilliseconds(th.Period), ts1, null);
            if (Leq1?.Count == 1 && Leq1[0] is double leqd1)
            {
                leq1 = leqd1;
            }
        }
        return leq0 - leq1 > pars.MinimaDifferenzaRumore;
    }

    /// <summary>
    /// Scans a single channel and builds intervals. A candidate opens when a sample passes the
    /// active threshold test and extends while samples keep passing. It closes through
    /// ChiudiIntervallo when a sample fails, when a sample lies outside the time filter or inside a
    /// mask, or when the next sample passes the current filter's end. pars.FiltroTime must hold at
    /// least one interval.
    /// </summary>
    private SorgenteResult FiltraPerSoglieAssoluteIntegral(TimeHistory entries, SourceParameters pars, 
        double maxRange = -1, DateTime? maxTimstampRange = null, bool addRumore = false, TimeHistory fullMeasure = null, bool ignoreDurata = false)
    {
        var ret = new SorgenteResult();
        var candidateStart = DateTime.MinValue; //(candidateStart) indica l'inizio di un possibile intervallo di superamento soglia
        var candidateEnd = DateTime.MinValue; // (candidateEnd) invece indica l'ultimo timestamp per cui la soglia è stata superata
        int filtroCount = 0;
        // The current filter's end keeps a candidate from spanning two filter intervals; it moves
        // to the next filter only when a candidate closes at that boundary.
        var nextFiltroEnd = pars.FiltroTime[filtroCount++].End;
        double max = 0;
        DateTime tsAtMax = DateTime.MinValue;
        DateTime firstTs = fullMeasure != null ? fullMeasure.Timestamps[0] : DateTime.MinValue;
        DateTime lastTs = fullMeasure != null ? fullMeasure.Timestamps[fullMeasure.Timestamps.Length - 1] : DateTime.MaxValue;
        var period = TimeSpan.FromMilliseconds(entries.Period);
        for (int i = 0; i < entries.Timestamps.Length; ++i)
        {
            if (!(IntervalloDateTime.PointIn(pars.FiltroTime, entries.Timestamps[i], false)) ||
                IntervalloDateTime.PointIn(pars.Maschere, entries.Timestamps[i], false))
            {
                if (candidateStart > DateTime.MinValue)
                {
                    ChiudiIntervallo(pars, maxRange, maxTimstampRange, addRumore, ignoreDurata, ret, 
                        ref candidateStart, ref candidateEnd, ref max, tsAtMax, firstTs, lastTs);
                }
            }
            else
            {
                int iEntryMax = i;

                int iNextEntry = (i < entries.Timestamps.Length - 1) ? i + 1 : -1;
                if (CondizioneConSogliaDisattivazione(candidateStart, pars, entries.Values[i][0]) ||
                    CondizioneConIntervalloSoglie(pars, entries.Values[i][0]))
                {
                    if (candidateStart == DateTime.MinValue)
                    {
                        // The candidate opens one period before the first passing sample, e.g. a
                        // passing sample at 100 s with a 1 s period opens it at 99 s, so that
                        // sample's whole period is covered.
                        candidateStart = entries.Timestamps[iEntryMax] - period;
                    }

                    candidateEnd = entries.Timestamps[iEntryMax];
                    // Records the peak and its time; SetSorgente stores them and FiltraEventi uses
                    // them.
                    if (entries.Values[i][0] > max)
                    {
                        max = entries.Values[iEntryMax][0];
                        tsAtMax = entries.Timestamps[iEntryMax];
                    }
                    if (iNextEntry > -1 && entries.Timestamps[iNextEntry] > nextFiltroEnd)
                    {
                        ChiudiIntervallo(pars, maxRange, maxTimstampRange, addRumore, ignoreDurata, ret, 
                            ref candidateStart, ref candidateEnd, ref max, tsAtMax, firstTs, lastTs);

                        if (filtroCount < pars.FiltroTime.Count)
                        {
                            nextFiltroEnd = pars.FiltroTime[filtroCount++].End;
                        }
                    }
                }
                else
                {
                    ChiudiIntervallo(pars, maxRange, maxTimstampRange, addRumore, ignoreDurata, ret, 
                        ref candidateStart, ref candidateEnd, ref max, tsAtMax, firstTs, lastTs);
                }
            }
        }
        // Closes a candidate that is still open when the data ends.
        SetSorgente(pars, ret, candidateStart, candidateEnd, max, tsAtMax, maxRange, maxTimstampRange, addRumore, ignoreDurata, firstTs, lastTs);
        return ret;
    }

    /// <summary>
    /// Passes the candidate to SetSorgente, then resets start, end and peak so the next passing
    /// sample opens a new candidate.
    /// </summary>
    void ChiudiIntervallo(SourceParameters pars, double maxRange, DateTime? maxTimstampRange, bool addRumore, bool ignoreDurata, SorgenteResult ret, 
        ref DateTime candidateStart, ref DateTime candidateEnd, ref double max, DateTime maxTs, DateTime firstTs, DateTime lastTs)
    {
        SetSorgente(pars, ret, candidateStart, candidateEnd, max, maxTs, maxRange, maxTimstampRange, addRumore, ignoreDurata, firstTs, lastTs);
        candidateStart = DateTime.MinValue;
        candidateEnd = DateTime.MinValue;
        max = 0;
    }

    /// <summary>
    /// For each band threshold, copies that band's column into a one-channel history and runs the
    /// single-channel search with the band's Start as the activation threshold and its End as the
    /// deactivation threshold. With SelectorAnd, any band that yields no interval empties the whole
    /// result; otherwise each band's intervals are merged in.
    /// </summary>
    SorgenteResult FiltraPerSoglieAssoluteSuBanda(TimeHistory entries, SourceParameters pars)
    {
        var ret = new SorgenteResult();
        foreach (var b in pars.BandsParameters.SoglieSuBanda)
        {
            var idxBand = GetIndexBand(pars.BandsParameters.Bands, b.Value);
            BandSourceSelector sb = pars.BandsParameters.SoglieSuBanda.FirstOrDefault(s => s.Value == pars.BandsParameters.Bands[idxBand]);
            if (sb != null)
            {
                var thTmp = new TimeHistory
                {
                    Timestamps = entries.Timestamps,
                    Period = entries.Period,
                    Values = new double[entries.Count][]
                };
                for (int i = 0; i < entries.Count; ++i)
                {
                    thTmp.Values[i] = new double[] { entries.Values[i][idxBand] };
                }
                var parsTmp = new SourceParameters(pars);
                // End = 0 puts the search in hysteresis mode (CondizioneConSogliaDisattivazione)
                // instead of range mode.
                parsTmp.SoglieAttivazione = new Intervallo<double> { Start = sb.Soglie.Start, End = 0 };
                parsTmp.SogliaDisattivazione = sb.Soglie.End;
                var sorgenteTmp = FiltraPerSoglieAssoluteIntegral(thTmp, parsTmp);
                if (sorgenteTmp.Intervalli.Count == 0 && pars.BandsParameters.SelectorAnd)
                {
                    ret = new SorgenteResult();
                    break;
                }
                ret = MergeIntervalli(ret, sorgenteTmp);
            }
        }
        return ret;
    }

    /// <summary>
    /// Merges the two interval lists through IntervalloDateTime.MergeIntervalli into a new result,
    /// leaving both inputs as they were.
    /// </summary>
    SorgenteResult MergeIntervalli(SorgenteResult vecchia, SorgenteResult nuova)
    {
        var merged = new SorgenteResult { Intervalli = new List<IntervalloDateTime>() };
        if (vecchia.Intervalli.Count > 1)
            merged.Intervalli.Add(vecchia.Intervalli[0]);
        else if (nuova.Intervalli.Count > 1)
            merged.Intervalli.Add(nuova.Intervalli[0]);
        foreach (var ix in IntervalloDateTime.MergeIntervalli(vecchia.Intervalli, nuova.Intervalli, false))
            merged.Intervalli.Add(ix);
        return merged;
    }

    int GetIndexBand(IList<double> bands, double value)
    {
        return bands.IndexOf(value);
    }

    /// <summary>
    /// Range mode, in force only when SoglieAttivazione.End &gt; 0: a sample passes when Start
    /// &lt;= value &lt;= End, so the range 60–75 accepts 70 and rejects 80. Hysteresis mode needs
    /// End &lt;= 0, so exactly one of the two tests can pass.
    /// </summary>
    protected bool CondizioneConIntervalloSoglie(SourceParameters pars, double value)
    {
        var ret = pars.SoglieAttivazione.End > 0;
        if (ret)
            ret = pars.SoglieAttivazione.Start <= value && value <= pars.SoglieAttivazione.End;
        return ret;
    }

    /// <summary>
    /// Hysteresis mode: SoglieAttivazione.Start opens a candidate and SogliaDisattivazione keeps it
    /// open, with the comparisons reversed when Polarità is false. With positive polarity,
    /// activation 70 and deactivation 65: 72 opens, 67 keeps it open, 64 closes it.
    /// </summary>
    protected bool CondizioneConSogliaDisattivazione(DateTime candidateStart, SourceParameters pars, double value)
    {
        var ret = pars.SoglieAttivazione.End <= 0;
        if (ret)
        {
            // Cerca sorgente attiva indicata con il valore massimo di livello raggiunto
            ret = (pars.Polarità && candidateStart == DateTime.MinValue && pars.SoglieAttivazione.Start <= value) || //pars.SoglieAttivazione.Start: soglia di attivazione quando polarità positiva
            (pars.Polarità && candidateStart > DateTime.MinValue && value >= pars.SogliaDisattivazione) || //pars.SogliaDisattivazione: soglia di disattivazione quando polarità positiva
            (!pars.Polarità && candidateStart == DateTime.MinValue && pars.SoglieAttivazione.Start >= value) || //pars.SoglieAttivazione.Start: soglia di attivazione quando polarità negativa
            (!pars.Polarità && candidateStart > DateTime.MinValue && value <= pars.SogliaDisattivazione); //pars.SogliaDisattivazione: soglia di disattivazione quando polarità negativa
        }
        return ret;
    }


    /// <summary>
    /// Accepts a candidate only if it was opened and has an end, if it is not the one excluded by
    /// maxRange and maxTimstampRange (same peak value and time), and if it lasts at least
    /// FiltroDurata unless ignoreDurata. The length test uses the raw candidate, and the stored
    /// interval is then widened by PreTrigger and PostTrigger: from 100 s to 400 s with 2 s each
    /// becomes 98 s to 402 s.
    /// </summary>
    private void SetSorgente(SourceParameters pars, SorgenteResult sr, DateTime candidateStart, DateTime candidateEnd, double max, DateTime maxTs,
        double maxRange, DateTime? maxTimstampRange, bool addRumore, bool ignoreDurata, DateTime firstTs, DateTime lastTs)
    {
        if (candidateStart > DateTime.MinValue && candidateEnd > DateTime.MinValue &&
            !(maxTimstampRange != null && max == maxRange && maxTs == maxTimstampRange) &&
            (ignoreDurata || candidateEnd - candidateStart >= pars.FiltroDurata))
        {
            var id = Guid.NewGuid().ToString();
            sr.Intervalli.Add(new IntervalloDateTime(candidateStart - pars.PreTrigger, candidateEnd + pars.PostTrigger)
            {
                Id = id,
                Max = max,
                MaxTimestamp = maxTs,
                Rumore = addRumore ? AddRumore(candidateStart, candidateEnd, id) : new IntervalloDateTime[0]
            });
        }
    }

    /// <summary>
    /// Builds the noise intervals around start to end through IntervalloDateTime.AddRumore, tagged
    /// with the interval id and using the ventiSec length.
    /// </summary>
    private IntervalloDateTime[] AddRumore(DateTime start, DateTime end, string idIntervallo)
    {
        return IntervalloDateTime.AddRumore(start, end, idIntervallo, ventiSec);
    }
    #endregion
}
