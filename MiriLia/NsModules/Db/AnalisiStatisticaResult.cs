using System.Drawing;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Db;

public enum StatisticType
{
    DistribuzioneProbabilità,
    DistribuzioneProbabilitàTemporale,
    ProbabilitàCumulativa,
    Percentili,
    PercentiliBandaTemporale,
    // The statistics plot labels (ScottPlotStatistic.GetYLabel) and the cursors' short names (GetStatisticParameterName)
    // name the engine's distributions, cumulative probabilities and percentiles so.
    DensitàDiProbabilità = DistribuzioneProbabilità,
    PercentileDeiLivelli = Percentili,
    SpettroTemporale = 7,
    CumulativeProbability = ProbabilitàCumulativa,
    ProbabilityDensityFunction = DistribuzioneProbabilità,
    DESCRITTIVA_SPETTRALE = 10,
    Heatmap,
    SPECTRAL,
    // The results panel and the statistics views name the engine's spectral statistics per period and per band so.
    CurvePerPeriod = PercentiliBandaTemporale,
    Percentile = PercentiliBandaTemporale,
    Spectrum = DESCRITTIVA_SPETTRALE,
}

/// <summary>Settings of a statistical analysis of the levels.</summary>
public class StatisticParameters
{
    public StatisticParameters()
    {
    }

    /// <summary>A copy of the settings of src (with copies of its lists).</summary>
    public StatisticParameters(StatisticParameters src)
    {
        ClassRange = src.ClassRange;
        TimeHistories = [.. src.TimeHistories];
        TimeRange = src.TimeRange;
        Percentili = [.. src.Percentili];
        Maschere = [.. src.Maschere];
        Bande = [.. src.Bande];
        IdMisura = src.IdMisura;
        NomeMisura = src.NomeMisura;
        Sorgenti = [.. src.Sorgenti];
        SorgentiId = [.. src.SorgentiId];
    }

    /// <summary>Width of the level classes in dB.</summary>
    public decimal ClassRange { get; set; }
    public List<TimeHistory> TimeHistories { get; set; } = new();
    /// <summary>Length of the time slots of the per-period analyses.</summary>
    public TimeSpan? TimeRange { get; set; }
    /// <summary>Levels N of the percentiles LN asked for.</summary>
    public List<double> Percentili { get; set; } = new();
    public List<IntervalloDateTime> Maschere { get; set; } = new();
    public List<double> Bande { get; set; } = new();
    /// <summary>Id of the measurement the analysis was run on.</summary>
    public string IdMisura { get; set; }
    public string NomeMisura { get; set; }
    /// <summary>The sources the analysis covers, and their ids.</summary>
    public List<Sorgente> Sorgenti { get; set; } = new();
    public List<string> SorgentiId { get; set; } = new();
}

/// <summary>Result of a statistical analysis: class values (or percentiles) with their plot settings.</summary>
public class AnalisiStatisticaResult
{
    public AnalisiStatisticaResult()
    {
    }

    /// <summary>A result for the document, with plot settings for the given number of series (no colour yet: the plot gives each its own).</summary>
    public AnalisiStatisticaResult(int numeroSerie, string documentId)
    {
        DocumentId = documentId;
        Color = Enumerable.Repeat(System.Drawing.Color.Empty, numeroSerie).ToList();
        Opacity = Enumerable.Repeat(255, numeroSerie).ToList();
        LineWeight = Enumerable.Repeat(1, numeroSerie).ToList();
    }

    public string Id { get; set; }
    public string DocumentId { get; set; }
    public string Name { get; set; }
    public StatisticType Type { get; set; }
    public StatisticParameters Parameters { get; set; }
    public Sorgente Sorgente { get; set; }
    public List<CursorStatistic> Cursors { get; set; } = new();
    public List<TimeHistory> Serie { get; set; }
    /// <summary>Value per class (or per percentile level), in ascending key order.</summary>
    public SortedDictionary<decimal, double> Entries { get; set; } = new();
    /// <summary>Sample count per class.</summary>
    public Dictionary<decimal, double> EntriesAssolute { get; set; } = new();
    public int NumCampioni { get; set; }
    public decimal ClassRange => Parameters?.ClassRange ?? 0;
    /// <summary>Level LN by N, in ascending N (PercentiliLevelToString shows them so).</summary>
    public SortedDictionary<int, double> Percentili { get; set; } = new();
    public AnalisiStatisticaResult ProbabilitàCumulativa { get; set; }
    public List<TimeHistory> SpectralAnalysisPerPeriod { get; set; }
    public List<double> Bande { get; set; }
    /// <summary>Heat map: covered period, level range and the class × slot matrix.</summary>
    public (IntervalloDateTime, Intervallo<double>, double[,]) TimeEntries;
    public List<Color> Color { get; set; } = new();
    /// <summary>Alpha (0-255) of each series' colour.</summary>
    public List<int> Opacity { get; set; } = new();
    public List<int> LineWeight { get; set; } = new();
    /// <summary>True for the per-period results, whose X axis is time.</summary>
    public bool HasTimeScale => TimeEntries.Item1 != null;
    /// <summary>Spectral statistics: the value of each percentile of Parameters.Percentili, one row per band of Bande.</summary>
    public double[][] SpectralEntries { get; set; }
    /// <summary>Heat map: the label of each class (row of TimeEntries), when the classes come with one.</summary>
    public List<string> Labels { get; set; }
}

public class CursorBase
{
    public int Id { get; set; }
    public string Name { get; set; }
    public CursorType Type { get; set; }
    /// <summary>Where the cursor stands on X (vertical cursors), null until placed.</summary>
    public double? PositionX { get; set; }
    /// <summary>Where a horizontal cursor stands on the y axis (a level, or a band's position on a colour map).</summary>
    public double PositionY { get; set; }
}

/// <summary>Cursor of a statistics plot that moves by steps of one class.</summary>
public class CursorStatistic : CursorBase
{
    public CursorStatistic(int id, double step, CursorType type, bool soloValoriValidi, bool selezionato)
    {
        Id = id;
        Step = step;
        Type = type;
        SoloValoriValidi = soloValoriValidi;
        Selezionato = selezionato;
    }

    public double Step { get; set; }
    /// <summary>True when the cursor stays on values inside the valid range.</summary>
    public bool SoloValoriValidi { get; set; }
    public bool Selezionato { get; set; }
}

/// <summary>Cursor of a heat map that moves by steps of one time slot.</summary>
public class CursorStatisticHeatmap : CursorStatistic
{
    public CursorStatisticHeatmap(int id, TimeSpan stepTempo, CursorType type, bool soloValoriValidi, bool selezionato)
        : base(id, stepTempo.TotalMilliseconds, type, soloValoriValidi, selezionato)
    {
        StepTempo = stepTempo;
    }

    public TimeSpan StepTempo { get; set; }
}
