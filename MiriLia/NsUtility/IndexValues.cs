using MiriLia.NsModules.Db;

namespace MiriLia.NsUtility;

/// <summary>
/// The single-number value of one index with its spectrum adaptation terms, its limit and the
/// verdict against that limit.
/// </summary>
public class IndexValues
{
    public IndexEnum Id { get; set; }
    public string Name => Id.ToDescription();
    public IndexElement IndexElement => new(Id, Name, "");
    public string Description { get; set; }
    public double Value { get; set; }
    public double ValueC { get; set; }
    public double ValueCtr { get; set; }
    public double? ValueC_50_3150 { get; set; }
    public double? ValueC_50_5000 { get; set; }
    public double? ValueC_100_5000 { get; set; }
    public double? ValueCtr_50_3150 { get; set; }
    public double? ValueCtr_50_5000 { get; set; }
    public double? ValueCtr_100_5000 { get; set; }
    public double TotalUntowardDeviation { get; set; }
    public string PlotBase64 { get; set; }

    /// <summary>The plot the report took of the index (PlotBase64), or null when there is none.</summary>
    public System.Drawing.Bitmap GetBitmap() =>
        string.IsNullOrEmpty(PlotBase64) ? null : new System.Drawing.Bitmap(new MemoryStream(Convert.FromBase64String(PlotBase64)));

    /// <summary>The index per band, in the order of the bands it was computed at.</summary>
    public double[] ValuesPerBand { get; set; } = [];
    /// <summary>The index, its reference curve and the shifted reference at each band (null where the curve has no value).</summary>
    public List<BandValue> Values { get; set; } = new();
    public List<BandValue> Reference { get; set; } = new();
    public List<BandValue> ShiftedReference { get; set; } = new();
    public double? Limit { get; private set; }
    public PassFailEnum? Compliance { get; private set; }

    /// <summary>
    /// Judges the value against the limit: an insulation index passes when it reaches the limit,
    /// a level index when it does not exceed it. Without a limit there is no verdict.
    /// </summary>
    public void SetCompliance(double? limit)
    {
        Limit = limit;
        Compliance = limit == null ? null
            : (Id.IsLevel() ? Value <= limit : Value >= limit) ? PassFailEnum.Compliant : PassFailEnum.NonCompliant;
    }
}

/// <summary>A value at a frequency band (Hz).</summary>
public class BandValue
{
    public double Band { get; set; }
    public double Value { get; set; }
}
