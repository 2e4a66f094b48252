/*
 * Groups an analysis's settings with its results, kept as lists by kind of statistic and a single
 * spectral result, together with the cursors placed on its plots.
 */
namespace MiriLia.NsModules.Db;

/// <summary>A statistical analysis saved on a document: its settings and the results it produced.</summary>
public class AnalisiStatistica
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string DocumentId { get; set; }
    public StatisticParameters Parameters { get; set; }
    public List<AnalisiStatisticaResult> Distribuzioni { get; set; }
    public List<AnalisiStatisticaResult> ProbabilitàCumulative { get; set; }
    public List<AnalisiStatisticaResult> CalcoloPercentilii { get; set; }
    public List<AnalisiStatisticaResult> DistribuzioniTemporali { get; set; }
    public AnalisiStatisticaResult SpectralStatistics { get; set; }
    /// <summary>
    /// This list starts empty, while the result lists and the spectral result stay null until they
    /// are assigned.
    /// </summary>
    public List<CursorStatistic> Cursors { get; set; } = new();
}
