/*
 * Computes statistics over measurement series limited to the intervals of a source: a histogram of
 * values in classes of ClassRange width, the share of samples at or above each class, percentile
 * levels, sums over class ranges, heatmaps of time against value, and per-period, per-band
 * percentile spectra. The public methods build on three private steps that must run in this order
 * on one result. ValorizzaClassi counts sorted, masked samples into classes and widens a running
 * class range. AzzeraClassiRestanti then fills the empty classes inside that range with zero.
 * ValoriRelativi keeps the counts in EntriesAssolute and turns Entries into percentages.
 * ProbabilitàCumulativa relies on that zero fill, because it steps from class to class by
 * ClassRange.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsUtility;

namespace MiriLia.NsModules;

/// <summary>
/// Holds no fields, so results come only from the arguments, though some methods write back into
/// pars: the first series' Period, and TimeHistories.
/// </summary>
public class NsStatisticsAnalysis : IStatisticsAnalysis
{
    /// <summary>
    /// Returns null when s is null. Otherwise each series is cut to each interval of s, and every
    /// non-empty piece is counted into the same result, so the histogram and its sample total cover
    /// all series and intervals together.
    /// </summary>
    public AnalisiStatisticaResult DistribuzioneProbabilità(StatisticParameters pars, Sorgente s, string documentId, Intervallo<decimal> classiUtili = null)
    {
        AnalisiStatisticaResult classi = null;
        if (s is not null)
        {
            classi = new AnalisiStatisticaResult(1, documentId)
            {
                Type = StatisticType.DistribuzioneProbabilità,
                Name = s.Name + " " + StatisticType.DistribuzioneProbabilità.ToString(),
                Parameters = pars,
                Sorgente = s,
                Cursors = new List<CursorStatistic>
                {
                    new CursorStatistic(0, (double)pars.ClassRange, CursorType.Verticale, false, false),    // cursore #1 sugli assissse verticale
                    new CursorStatistic(1, (double)pars.ClassRange, CursorType.Verticale, false, false)  // cursore #2 sugli assissse verticale
                },
                Serie = pars.TimeHistories

            };

            // Both bounds start at the decimal extremes and go to ValorizzaClassi in swapped
            // order. lastClass is thus lowered to the lowest class start seen, and firstClass
            // raised to the highest right end. With no samples they stay crossed, and
            // AzzeraClassiRestanti adds nothing.
            decimal firstClass = new(-1, -1, -1, true, 0); // min value di decimal
            decimal lastClass = new(-1, -1, -1, false, 0); // max value di decimal
            int numValues = 0;
            if (classi.Serie is not null)
            {
                for (int j = 0; j < classi.Serie.Count; j++)
                {
                    TimeHistory serie = classi.Serie[j];
                    foreach (var interval in s.Intervalli)
                    {
                        var serie2 = serie.Filtra(interval, false);
                        if (serie2.Count > 0)
                        {
                            // Keys from every call sit on the same ClassRange grid from 0, so
                            // counts from different pieces merge into the same classes.
                            numValues += ValorizzaClassi(pars, classiUtili, classi, ref lastClass, ref firstClass, serie2);
                        }

                    }
                }

                // Fills with zero every class step between the overall minimum and maximum that no
                // sample reached.
                AzzeraClassiRestanti(pars, classi, lastClass, firstClass);

                // calcolo dei valori percentuali relativi
                ValoriRelativi(classi, numValues);
            }
        }
        return classi;
    }

    /// <summary>
    /// Builds a heatmap of the first series only. Each column is one TimeRange slot, each row one
    /// class of ClassRange, and each cell the percentage of that slot's samples in the class. Slots
    /// whose start lies outside the source stay 0. With s null, only the shell with its three
    /// cursors is returned. TimeRange must be set.
    /// </summary>
    public AnalisiStatisticaResult DistribuzioneProbabilitàTemporale(StatisticParameters pars, Sorgente s, string misuraName, string documentId)
    {
        var docName = $"{s?.Name} {StatisticType.DistribuzioneProbabilitàTemporale} [{misuraName}]";
        AnalisiStatisticaResult completePlot = new AnalisiStatisticaResult(1, documentId)
        {
            Type = StatisticType.DistribuzioneProbabilitàTemporale,
            Name = docName,
            Sorgente = s,
            Parameters = pars,
            Cursors = new List<CursorStatistic>
            {
                // cursore #1 e #2 lungo le time-ticks
                new CursorStatisticHeatmap(0, pars.TimeRange??TimeSpan.Zero, CursorType.Verticale, true, false), 
                new CursorStatisticHeatmap(1, pars.TimeRange??TimeSpan.Zero, CursorType.Verticale, true, false), 

                // cursore #3 lungo le y-ticks
                new CursorStatistic(0, (double)pars.ClassRange, CursorType.Orizzontale, false, false), 
            },
        };

        var pPlot = completePlot;
        if (s is not null)
        {
            // The time span runs from the first interval's start to the last interval's end, gaps
            // included.
            pPlot.TimeEntries.Item1 = new IntervalloDateTime() { Start = s.Intervalli[0].Start, End = s.Intervalli[s.Intervalli.Count - 1].End };

            // Rows are laid out from the series' own minimum and maximum, not from class starts.
            var minMax = pars.TimeHistories[0].GetMinMaxValues();
            pPlot.TimeEntries.Item2 = new Intervallo<double>() { Start = minMax.Item1, End = minMax.Item2 };
            if (pars.TimeHistories[0].Period == 0)
            {
                // With no stored period, the gap in ms between the first two timestamps is used,
                // which needs at least two samples.
                pars.TimeHistories[0].Period = Convert.ToInt32((pars.TimeHistories[0].Timestamps[1] - pars.TimeHistories[0].Timestamps[0]).TotalMilliseconds);
            }
            // Samples per slot, rounded down: TimeRange 1 h with Period 1000 ms gives 3600.
            var nPeriodsRange = Convert.ToInt32(
                Math.Floor((double)pars.TimeRange!.Value.Ticks / (double)TimeSpan.FromMilliseconds(pars.TimeHistories[0].Period).Ticks));

            // One heatmap column per TimeRange slot across the whole span from the first to the
            // last interval, the last partial one included. Rows cover min..max of the series in ClassRange steps, plus one.
            int dimCol = Convert.ToInt32(Math.Ceiling((double)(pPlot.TimeEntries.Item1.End - pPlot.TimeEntries.Item1.Start).Ticks / pars.TimeRange!.Value.Ticks));
            // Example: a span of 10 h 30 min with TimeRange 1 h gives 11 columns, and min 40, max
            // 72.3 with ClassRange 1 gives ceil(33.3) = 34 rows.
            int dimRow = (int)(Math.Ceiling(((minMax.Item2 - minMax.Item1) / (double)pars.ClassRange) + 1));
            pPlot.TimeEntries.Item3 = new double[dimRow, dimCol];
            // Position in the first series where the next slot's samples start. It advances by
            // nPeriodsRange only for slots inside the source, so slices are taken in order by
            // position rather than matched by timestamp. The loop stops early once the samples run
            // out.
            int ixStartSanze = 0;
            for (int i = 0; i < dimCol && ixStartSanze < pars.TimeHistories[0].Count; i++)
            {
                if (s.InSorgente(pPlot.TimeEntries.Item1.Start + (i * pars.TimeRange!.Value)))
                {
                    var serieoneshot = new TimeHistory();
                    var ixStart = ixStartSanze;
                    // The last slice is clipped to the series length.
                    var ixEnd = ixStartSanze + nPeriodsRange < pars.TimeHistories[0].Count ? ixStartSanze + nPeriodsRange : pars.TimeHistories[0].Count;
                    ixStartSanze += nPeriodsRange;

                    serieoneshot.Timestamps = pars.TimeHistories[0].Timestamps.Skip(ixStart).Take(ixEnd - ixStart).ToArray();
                    serieoneshot.Values = pars.TimeHistories[0].Values.Skip(ixStart).Take(ixEnd - ixStart).ToArray();
                    AnalisiStatisticaResult classi = new AnalisiStatisticaResult(1, documentId)
                    {
                        Type = StatisticType.DistribuzioneProbabilità,
                        Name = docName,
                        Parameters = pars,
                        Sorgente = s,
                        Serie = new List<TimeHistory>() { serieoneshot }
                    };

                    decimal firstClass = new decimal(0);
                    decimal lastClass = new decimal(0);

                    // No zero fill follows, so classes with no samples in this slot leave their
                    // cells at 0.
                    int numValues = ValorizzaClassi(pars, null, classi, ref firstClass, ref lastClass, classi.Serie[0]);

                    // calcolo dei valori percentuali relativi
                    ValoriRelativi(classi, numValues);

                    foreach (decimal dValue in classi.Entries.Keys)
                    {
                        // Convert.ToInt32 rounds to the nearest row, with halves going to even.
                        // Example: min 40, ClassRange 1 and class 45 give row index 5, stored at
                        // matrix row dimRow - 6, so higher values sit in lower matrix rows. A
                        // class start below the minimum can round to -1 and is dropped by the
                        // check below.
                        int rowIndex = Convert.ToInt32(((Convert.ToDouble(dValue) - minMax.Item1) / (double)pars.ClassRange));
                        if (0 <= rowIndex && rowIndex < dimRow)
                        {
                            pPlot.TimeEntries.Item3[dimRow - rowIndex - 1, i] = classi.Entries[dValue];
                        }
                    }
                }
            }
        }

        return pPlot;
    }

    /// <summary>
    /// This variant walks each interval of s in whole TimeRange windows located by timestamp, and
    /// sizes the rows from the class range actually seen rather than from the raw min and max.
    /// Intervals shorter than TimeRange, and each interval's trailing partial window, add no
    /// column. At the end, Item2 holds the lowest class start and the highest right end over all
    /// windows.
    /// </summary>
    public AnalisiStatisticaResult DistribuzioneProbabilitàTemporale2(StatisticParameters pars, Sorgente s, string misuraName, string documentId)
    {
        string docName = $"{s?.Name} {StatisticType.DistribuzioneProbabilitàTemporale} [{misuraName}]";

        AnalisiStatisticaResult completePlot = new(1, documentId);
        completePlot.Type = StatisticType.DistribuzioneProbabilitàTemporale;
        completePlot.Name = docName;
        completePlot.Sorgente = s;
        completePlot.Parameters = pars;
        completePlot.Cursors = new List<CursorStatistic>
        {
            new CursorStatistic(0, (double)pars.ClassRange, CursorType.Verticale, true, false), // cursore #1 sugli assissse verticale con valori all'interno del campo di validità
            new CursorStatistic(1, (double)pars.ClassRange, CursorType.Verticale, true, false), // cursore #2 sugli assissse verticale con valori all'interno del campo di validità
            new CursorStatistic(0, (double)pars.ClassRange, CursorType.Orizzontale, false, false)  // cursore #3 sugli assissse orizzontali
        };
        if (s is not null)
        {
            completePlot.TimeEntries.Item1 = new IntervalloDateTime() { Start = s.Intervalli[0].Start, End = s.Intervalli[^1].End };
            // Starts from the double extremes so that the first window sets both ends.
            completePlot.TimeEntries.Item2 = new Intervallo<double>() { Start = Double.MaxValue, End = Double.MinValue };

            // Counts the whole TimeRange slots from the first start to the last end; integer
            // division of ticks truncates. This is the column count of the grid.
            var nPeriodsRange = Convert.ToInt32((completePlot.TimeEntries.Item1.End - completePlot.TimeEntries.Item1.Start).Ticks / pars.TimeRange!.Value.Ticks);

            // As in DistribuzioneProbabilità, these go to ValorizzaClassi swapped. lastClass
            // tracks the lowest class start and firstClass the highest right end, carried across
            // all windows of all intervals.
            decimal firstClass = new(-1, -1, -1, true, 0); // min value di decimal
            decimal lastClass = new(-1, -1, -1, false, 0); // max value di decimal
            Dictionary<int, SortedDictionary<decimal, double>> tempEntries = new();
            foreach (IntervalloDateTime itv in s?.Intervalli)
            {
                if (itv.End - itv.Start < pars.TimeRange)
                    continue;

                var timeStamp = itv.Start;
                // Column of the interval's first window, in whole slots from the overall start.
                // Example: overall start 08:00, interval start 10:30 and TimeRange 1 h give column
                // 2, and its windows then take columns 2, 3 and on.
                var nCol = Convert.ToInt32((itv.Start - completePlot.TimeEntries.Item1.Start).Ticks / pars.TimeRange!.Value.Ticks);
                while (timeStamp + pars.TimeRange <= itv.End)
                {

                    TimeHistory serieoneshot = new();
                    int ixStart, ixEnd;
                    // FirstOrDefault returns default(DateTime) when no timestamp qualifies, and
                    // IndexOf then yields -1: the window then runs to the end of the samples.
                    ixStart = pars.TimeHistories[0].Timestamps.ToList().IndexOf(pars.TimeHistories[0].Timestamps.FirstOrDefault(ts => ts >= timeStamp));
                    // The end index is the first timestamp at or after the window end, so each
                    // window takes the samples with start <= t < end.
                    ixEnd = pars.TimeHistories[0].Timestamps.ToList().IndexOf(pars.TimeHistories[0].Timestamps.FirstOrDefault(ts => ts >= timeStamp + pars.TimeRange));
                    if (ixStart < 0) ixStart = pars.TimeHistories[0].Timestamps.Length;
                    if (ixEnd < 0) ixEnd = pars.TimeHistories[0].Timestamps.Length;

                    serieoneshot.Timestamps = pars.TimeHistories[0].Timestamps.Skip(ixStart).Take(ixEnd - ixStart).ToArray();
                    serieoneshot.Values = pars.TimeHistories[0].Values.Skip(ixStart).Take(ixEnd - ixStart).ToArray();
                    AnalisiStatisticaResult classi = new(1, documentId)
                    {
                        Type = StatisticType.DistribuzioneProbabilità,
                        Name = docName,
                        Parameters = pars,
                        Sorgente = s,
                        Serie = [serieoneshot]
                    };

                    var numValues = ValorizzaClassi(pars, null, classi, ref lastClass, ref firstClass, classi.Serie[0]);
                    // Item2 follows the running bounds after each window.
                    if (completePlot.TimeEntries.Item2.Start > Convert.ToDouble(lastClass))
                        completePlot.TimeEntries.Item2.Start = Convert.ToDouble(lastClass);
                    if (completePlot.TimeEntries.Item2.End < Convert.ToDouble(firstClass))
                        completePlot.TimeEntries.Item2.End = Convert.ToDouble(firstClass);
                    // Zeros are filled only over the range known so far. Windows processed earlier
                    // therefore lack classes first seen later, and those cells keep 0 in the grid.
                    AzzeraClassiRestanti(pars, classi, lastClass, firstClass);

                    // calcolo dei valori percentuali relativi
                    ValoriRelativi(classi, numValues);

                    // Each window adds its own column key, advancing by one per TimeRange step.
                    tempEntries.Add(nCol, classi.Entries);
                    nCol++;

                    timeStamp = timeStamp + pars.TimeRange!.Value;
                }
            }

            // rowIndex = (ValoreClasse-lastClass)/step
            // totalRows = ((firstClass-lastClass)/step)+1;
            var totalRows = (int)Math.Truncate(((firstClass - lastClass) / pars.ClassRange)) + 1;
            // Example: lowest class 40, highest end 73 and ClassRange 1 give 34 rows.
            completePlot.TimeEntries.Item3 = new double[totalRows, nPeriodsRange];
            foreach (int col in tempEntries.Keys)
            {
                foreach (var ValoreClasse in tempEntries[col])
                {
                    // Rows are flipped: with those numbers, key 40 lands in row 33 and key 73 in
                    // row 0.
                    int rowIndex = totalRows - 1 - (int)Math.Truncate((ValoreClasse.Key - lastClass) / pars.ClassRange);
                    completePlot.TimeEntries.Item3[rowIndex, col] = ValoreClasse.Value;
                }
            }

        }
        return completePlot;
    }

    /// <summary>
    /// Gives, for each class, the percentage of samples in that class or above it. It walks
    /// dp.Entries in key order and expects each key to be exactly ClassRange above the previous
    /// one, as AzzeraClassiRestanti leaves them. It also needs the EntriesAssolute and NumCampioni
    /// values set by ValoriRelativi.
    /// </summary>
    public AnalisiStatisticaResult ProbabilitàCumulativa(AnalisiStatisticaResult dp, Sorgente s, string documentId)
    {
        var pc = new AnalisiStatisticaResult(1, documentId)
        {
            Type = StatisticType.ProbabilitàCumulativa,
            Name = s.Name + " " + StatisticType.ProbabilitàCumulativa.ToString(),
            Parameters = dp.Parameters,
            Sorgente = s,
            Cursors = new List<CursorStatistic>()
                {
                new(0, (double)dp.ClassRange, CursorType.Verticale, false, false),    // cursore #1 sugli assissse verticale
                new(1, (double)dp.ClassRange, CursorType.Verticale, false, false)  // cursore #2 sugli assissse verticale
                },
            Serie = dp.Serie,
            NumCampioni = dp.NumCampioni
        };

        var eKeys = dp.Entries.Keys.ToArray();
        Dictionary<decimal, double> assoluteValues = new();
        for (int i = 0; i < eKeys.Length; i++)
        {
            var eKey = eKeys[i];
            if (i == 0)
            {
                pc.Entries.Add(eKey, 100);
                assoluteValues.Add(eKey, 0);
            }
            else
            {
                // Samples below this class are those below the previous class plus the previous
                // class's count. Example: counts {42:3, 43:0, 44:1, 45:0} with N = 4 give 100, 25,
                // 25, 0.
                assoluteValues.Add(eKey, dp.EntriesAssolute[eKey - dp.ClassRange] + assoluteValues[eKey - dp.ClassRange]);
                pc.Entries.Add(eKey, 100 - ((100 * assoluteValues[eKey]) / pc.NumCampioni));
            }
        }

        return pc;
    }

    /// <summary>
    /// Reads only pc.Serie, the raw series, not its class entries. Entries gets one value for each
    /// level from 1 to 100. Percentili copies out the levels requested in pars.Percentili,
    /// truncated to whole numbers, and leaves out any level that truncates to 0. With a null pc or
    /// no series, both stay empty.
    /// </summary>
    public AnalisiStatisticaResult CalcoloPercentili(StatisticParameters pars, AnalisiStatisticaResult pc, Sorgente s, string documentId)
    {
        var p = new AnalisiStatisticaResult(1, documentId)
        {
            Type = StatisticType.Percentili,
            Name = s.Name + " " + StatisticType.Percentili.ToString(),
            ProbabilitàCumulativa = pc,
            Sorgente = s,
            Parameters = pars,
            Cursors = new List<CursorStatistic>
            {
                new CursorStatistic(0, (double)pars.ClassRange, CursorType.Verticale, false, false),    // cursore #1 sugli assissse verticale
                new CursorStatistic(1, (double)pars.ClassRange, CursorType.Verticale, false, false)  // cursore #2 sugli assissse verticale
            }
        };

        if (pc is not null)
        {
            if (pc.Serie?.Count > 0)
            {
                var values = TimeHistory.SortTimeHistories2(pc.Serie);
                for (int i = 1; i <= 100; i++)
                {
                    Double value = SingoloPercentile(pars.ClassRange, i, values);
                    p.Entries.Add(i, value);
                }
                foreach (double p1 in pars.Percentili)
                {
                    // A level of 12.7 becomes 12.
                    int level = (int)p1;
                    if (level != 0)
                    {
                        p.Percentili.Add(level, p.Entries[level]);
                    }
                }
            }
        }
        return p;
    }

    /// <summary>
    /// Level L picks the value about (100 - L)% of the way up the ascending values, so roughly L%
    /// of the samples lie above it. Level 100 gives the smallest value; with n = 99, level 1 gives
    /// rank 99, the largest.
    /// </summary>
    public Double SingoloPercentile(decimal classRange, double level, double[] values)
    {
        Double percentile = 0;
        int ixPercentile;
        int numCampioni = values.Length;
        // The rank (from 1) in the ascending values is truncate((n+1)*(100-level)/100). With n = 99 and
        // level 90, the rank is 10, the index 9. A rank past the ends reads the end value; with no
        // values the result is 0.
        ixPercentile = Math.Max(0, Math.Min(Convert.ToInt32(Math.Truncate((((numCampioni + 1) * (100 - level)) / 100))) - 1, numCampioni - 1));
        if (0 <= ixPercentile && ixPercentile < numCampioni)
        {
            percentile = values[ixPercentile];
        }

        return percentile;
    }

    /// <summary>
    /// Sums the entries whose class key lies in the closed range [Start, End]. On a percentage
    /// distribution, this is the share of samples in those classes. Example: entries {42:75, 43:0,
    /// 44:25} with range 43..44 give 25. A collapsed range returns 0.
    /// </summary>
    public Double DensitàProbabilità(AnalisiStatisticaResult distribuzione, Intervallo<Double> range)
    {
        Double pK = 0;
        if (!range.Collapsed)
        {
            foreach (var dEntry in distribuzione.Entries)
            {
                if (range.Start <= Convert.ToDouble(dEntry.Key) && Convert.ToDouble(dEntry.Key) <= range.End)
                {
                    pK += dEntry.Value;
                }
            }
        }
        return pK;
    }

    /// <summary>
    /// Returns one value per requested percentile for one band, or all zeros when the band is not
    /// in par.Bande. The band's position in omd.bands selects the channel, and the loaded series is
    /// filtered to it over the source intervals. That result replaces par.TimeHistories for every
    /// later call that shares par.
    /// </summary>
    public Double[] CalcolaPercentiliPerBanda(StatisticParameters par, OctaveMeasureDoc omd, TimeHistory thLoaded, Sorgente s, double banda, string docId, UnitàDiMisura um)
    {
        Double[] percentiliPerBanda = new Double[par.Percentili.Count];

        if (par.Bande.Contains(banda))
        {
            int isb = omd.bands.IndexOf(banda);

            par.TimeHistories = thLoaded.FiltraBanda(s?.Intervalli, isb);
            var dp = DistribuzioneProbabilità(par, s, docId);

            ProbabilitàCumulativa(dp, s, docId);

            var p = CalcoloPercentili(par, dp, s, docId);
            // Values are copied in Percentili's enumeration order. Levels left out there (those
            // truncating to 0) leave the trailing slots at 0.
            for (int i = 0; i < p?.Percentili?.Count; i++)
            {
                percentiliPerBanda[i] = p.Percentili.Values.ToArray()[i];
            }
        }
        return percentiliPerBanda;
    }

    /// <summary>
    /// Splits s into TimeRange periods and computes the requested percentiles for each period and
    /// band. It builds one series per percentile, whose samples are arrays with one value per band,
    /// timestamped with the period's end. The measurement series is loaded once and refiltered for
    /// each band and period.
    /// </summary>
    public AnalisiStatisticaResult SpectralStatisticPerPeriod(StatisticParameters par, Sorgente s, string analisiName, string docId, OctaveMeasureDoc omd, UnitàDiMisura um)
    {
        var p = new AnalisiStatisticaResult(par.Percentili.Count, docId)
        {
            Id = Guid.NewGuid().ToString(),
            Name = analisiName,
            Parameters = par,
            Sorgente = s,
            SpectralAnalysisPerPeriod = new List<TimeHistory>(),
            Bande = omd.bands,
            Type = StatisticType.PercentiliBandaTemporale
        };
        var countSorgenti = 0;
        var sorgentiPerPeriodo = s.GetSorgentiMultiPeriodo((int)par.TimeRange!.Value.TotalMilliseconds, TimeUnit.Ms, false, null, null, null).Skip(1).ToArray();
        foreach (var pa in par.Percentili)
        {
            // One output series per requested percentile, sized by the period count so that the
            // slots indexed below exist.
            TimeHistory spectralTH = new TimeHistory(sorgentiPerPeriodo.Length);
            spectralTH.Period = par.TimeRange!.Value.TotalMilliseconds;
            p.SpectralAnalysisPerPeriod.Add(spectralTH);
        }
        var th = TimeSerie.GetTimeHistoryByDocId4(omd.Id, string.IsNullOrEmpty(omd.name) ? omd.measureId : omd.name, omd.period, true);

        while (countSorgenti < sorgentiPerPeriodo.Count())
        {

            p.SpectralAnalysisPerPeriod.ForEach(th => th.Timestamps[countSorgenti] = sorgentiPerPeriodo[countSorgenti].IstanteFinale);
            // Each percentile series gets a fresh band array for this period before the band loop
            // fills it.
            p.SpectralAnalysisPerPeriod.ForEach(th => th.Values[countSorgenti] = new double[omd.bands.Count]);

            for (int banda = 0; banda < omd.bands.Count; banda++)
            {
                var rr = CalcolaPercentiliPerBanda(par, omd, th, sorgentiPerPeriodo[countSorgenti], omd.bands[banda], docId, um);

                for (int i = 0; i < par.Percentili.Count; i++)
                {
                    // Result i goes to percentile series i, at this period and band.
                    p.SpectralAnalysisPerPeriod[i].Values[countSorgenti][banda] = rr[i];
                }
            }
            countSorgenti++;
        }
        return p;
    }


    /// <summary>
    /// Sorts the masked first-channel values and counts them into classes of width ClassRange,
    /// starting from the class at or below the truncated minimum. firstClass is only ever lowered
    /// and lastClass only raised, so the same pair can carry over several calls. Returns the number
    /// of masked samples, or 0 when masking leaves nothing.
    /// </summary>
    private int ValorizzaClassi(StatisticParameters pars, Intervallo<decimal> classiUtili, AnalisiStatisticaResult classi, ref decimal firstClass, ref decimal lastClass, TimeHistory serie)
    {
        TimeHistory serie2 = serie.Maschera(pars.Maschere);

        int numValues = 0;

        if (serie2?.Count > 0)
        {
            var ls = serie2.Values.Select(s => s[0]).ToList();
            ls.Sort();
            double[] values = ls.ToArray();

            numValues = serie2.Count;

            // individuazione dei valori della prima classe: the class below the truncated minimum on
            // the grid of ClassRange steps from 0, so the classes of every call line up.
            decimal startClass = Math.Floor((decimal)Math.Truncate(values[0]) / pars.ClassRange) * pars.ClassRange;

            if (startClass < firstClass)
                firstClass = startClass;

            // calcolo dell'estremo destro
            var endEstremo = Convert.ToInt32(Math.Truncate(values[^1] + (double)pars.ClassRange));
            if (((decimal)endEstremo) > lastClass)
                lastClass = (decimal)endEstremo;

            // creazione distribuzione
            {
                var rangeFinale = startClass;
                int ixSerie = 0; // indice intero all'interno di serie2
                while (ixSerie < numValues)
                {
                    // Each value goes to the first class k, counting up from startClass, for which
                    // value <= k + ClassRange, so every value up to startClass + ClassRange lands
                    // in startClass. Example with ClassRange 1: 42.0, 42.7 and 43.0 go to 42, and
                    // 44.2 goes to 44. Class 43 stays absent until the zero fill.
                    while (values[ixSerie] > ((double)(rangeFinale + pars.ClassRange)))
                    {
                        rangeFinale += pars.ClassRange;
                    }
                    // calcolo della classe a seconda della tolleranza indicata
                    if (!classi.Entries.ContainsKey(rangeFinale))
                        classi.Entries.Add(rangeFinale, 1);
                    else
                        classi.Entries[rangeFinale]++;

                    ixSerie++;
                }
                // Aggiunta del bordo mancante (+ classRange per il bordo destro)
                if (classi.Entries.Count > 0)
                    classi.Entries.Add(classi.Entries.Keys.Max() + pars.ClassRange, 0);
                // The right end reaches at least that border, so no class below it is left out.
                lastClass = Math.Max(lastClass, classi.Entries.Keys.Max());
            }
        }
        return numValues;
    }

    /// <summary>
    /// Adds a zero class at each ClassRange step from firstClass up to, but not including,
    /// lastClass; existing classes keep their counts. Callers pass the lowest class start as
    /// firstClass, so the steps stay on the class grid. When firstClass &gt;= lastClass, nothing is
    /// added.
    /// </summary>
    private void AzzeraClassiRestanti(StatisticParameters pars, AnalisiStatisticaResult classi, decimal firstClass, decimal lastClass)
    {
        for (decimal p = firstClass; p < lastClass; p += pars.ClassRange)
        {
            if (!classi.Entries.ContainsKey(p))
                classi.Entries.Add(p, 0);
        }
    }

    /// <summary>
    /// Keeps each count in EntriesAssolute, then scales Entries to a percentage of numValues, so a
    /// class with 3 of 4 samples becomes 75. It runs once per result, after all counting, and does
    /// nothing when numValues is 0.
    /// </summary>
    private void ValoriRelativi(AnalisiStatisticaResult classi, int numValues)
    {
        if (numValues > 0)
        {
            foreach (decimal p in classi.Entries.Keys.ToList())
            {
                classi.EntriesAssolute.Add(p, classi.Entries[p]);
                classi.Entries[p] *= (100 / ((double)numValues));
            }
            classi.NumCampioni = numValues;
        }
    }

}
