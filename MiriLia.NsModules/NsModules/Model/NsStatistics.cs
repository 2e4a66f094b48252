/*
 * Turns timestamped dB class statistics into a heatmap analysis result. Each NsStatistics is built
 * from one sample whose single row of values matches the configured classes, and it labels each
 * class as "(low - high) dB". ToAnalisiStatisticaResult reads the class width and bounds back out
 * of the first and last labels and takes the time step from the first two timestamps. It then
 * copies every value into a class-by-time matrix, so label parsing depends on the exact format the
 * constructor writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Model;

public class NsStatistics : ViewModelBase
{
    public string[] Labels { get; set; } = [];
    public double[] Values { get; set; } = [];

    public NsStatistics(StatisticsTimeMeasureDoc cfg, StatisticsTimeValue value)
    {
        Timestamp = value.Timestamp;
        // A sample is accepted only as a single row whose length equals the class count. Otherwise
        // Labels and Values stay empty arrays, which later makes ToAnalisiStatisticaResult return
        // null.
        if (value.Values?.Length == 1 && value.Values[0].Length == cfg.Classes.Length)
        {
            Values = value.Values[0];
            Labels = new string[cfg.Classes.Length];
            for (int i = 0; i < value.Values[0].Length; i++)
            {
                // Each class is read as a pair of lower and upper bound, so classes {30, 35} give
                // the label "(30 - 35) dB".
                Labels[i] = $"({cfg.Classes[i][0]} - {cfg.Classes[i][1]}) dB";
            }
        }
    }

    public DateTime Timestamp { get; set; }

    public static AnalisiStatisticaResult? ToAnalisiStatisticaResult(List<NsStatistics> statistics, Misura misura)
    {
        log.Debug("Begin");
        AnalisiStatisticaResult? analisiStatisticaResult = null;
        if (misura.Document != null && misura.Document.Project != null && statistics.Count > 0 &&
            statistics[0].Labels.Length > 0)
        {
            var sorgente = NsSorgente.GetSorgenteInteraMisura(misura.Document.Id, misura.Document.Project);
            if (sorgente is not null)
            {
                // The step is the gap between the first two samples, which treats the samples as
                // evenly spaced. With a single sample, the whole duration of the source is used
                // instead.
                var timeRange = statistics.Count > 1
                    ? statistics[1].Timestamp - statistics[0].Timestamp
                    : sorgente.DurataComplessiva;
                // The class width comes from the first label: "(30 - 35) dB" gives 5 with
                // firstClass 30. lastClass is the upper bound of the last label, so the vertical
                // interval spans from the lowest to the highest bound.
                var classRange = ConvertToClassRange(statistics[0].Labels[0], out var firstClass, out _);
                _ = ConvertToClassRange(statistics[0].Labels.Last(), out _, out var lastClass);
                // An entry with an empty Values array makes Min or Max throw, and one shorter than
                // the first entry fails indexing. Both land in the catch and give null.
                try
                {
                    var statisticMin = statistics.Min(s => s.Values.Min());
                    var statisticMax = statistics.Max(s => s.Values.Max());
                    analisiStatisticaResult = new AnalisiStatisticaResult()
                    {
                        Name = misura.Name,
                        Id = Guid.NewGuid().ToString(),
                        DocumentId = misura.Document.Id,
                        Type = StatisticType.Heatmap,
                        Cursors =
                        [
                            new CursorStatisticHeatmap(0, timeRange, CursorType.Horizontal, true, false),
                            new CursorStatistic(0, (double)classRange, CursorType.Vertical, false, false)
                        ],
                        Parameters = new StatisticParameters()
                        {
                            ClassRange = classRange,
                            IdMisura = misura.Id,
                            NomeMisura = misura.Name,
                            Sorgenti = [sorgente],
                            SorgentiId = [sorgente.Id],
                            TimeRange = timeRange
                        },
                        TimeEntries = (new IntervalloDateTime(sorgente.IstanteIniziale, sorgente.IstanteFinale),
                            new Intervallo<double>
                                { Start = (double)firstClass, End = (double)lastClass }, new double[statistics[0].Values.Length,
                                statistics.Count]),
                        Labels = statistics[0].Labels.ToList()
                    };
                    // The matrix is indexed [class, sample], so 3 classes over 10 samples fill a
                    // 3x10 array with one column per timestamp.
                    for (int i = 0; i < statistics[0].Values.Length; i++)
                    {
                        for (int j = 0; j < statistics.Count; j++)
                        {
                            analisiStatisticaResult.TimeEntries.Item3[i, j] = statistics[j].Values[i];
                        }
                    }
                }
                catch(Exception e)
                {
                    analisiStatisticaResult = null;
                    log.Error(e);
                }
            }
        }

        log.Debug("End");
        return analisiStatisticaResult;
    }

    private static decimal ConvertToClassRange(string label, out decimal firstClass, out decimal lastClass)
    {
        // Commas become dots so decimal bounds parse under the invariant culture. For example,
        // "(32,5 - 35) dB" splits into "32,5" and "35", parses to 32.5 and 35, and returns 2.5.
        label = label.Replace(" dB", string.Empty);
        var parts = label.Trim('(', ')').Split(" - ");
        if (parts.Length != 2)
        {
            throw new FormatException("Label format is invalid. Expected format: (ab,cd - ef,gh) dB");
        }
        if (!decimal.TryParse(parts[0].Replace(',', '.'), CultureInfo.InvariantCulture, out firstClass) ||
            !decimal.TryParse(parts[1].Replace(',', '.'), CultureInfo.InvariantCulture, out lastClass))
        {
            throw new FormatException("Unable to parse numeric values from the label.");
        }
        return lastClass - firstClass;
    }
}
