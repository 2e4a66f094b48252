using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>
/// The parameters the insulation indexes were computed with: reference absorption areas (m²),
/// reference reverberation time (s), the frequency of the single number and the background margins.
/// Unset values fall back to the engine's.
/// </summary>
public class IndexesParameters
{
    public double? A0Lvalue { get; set; }
    public double? A0Dvalue { get; set; }
    public double? T0Dvalue { get; set; }
    public double? ReferenceFrequency { get; set; }
    public double SogliaDifferenza1 { get; set; }
    public double SogliaDifferenza2 { get; set; }
    public double SogliaDifferenzaMin { get; set; }
}

/// <summary>
/// The insulation indexes of a partition or a source position: each index per band (at Bands) with
/// its single-number value, and the parameters they were computed with.
/// </summary>
public class IndexesValues : IComparable<IndexesValues>
{
    public IndexesValues()
    {
    }

    /// <summary>A copy of the values, to compare a new computation with.</summary>
    public IndexesValues(IndexesValues src)
    {
        Bands = src.Bands.ToArray();
        Values = src.Values.ToDictionary(v => v.Key, v => new IndexValues
        {
            Id = v.Value.Id, Value = v.Value.Value, ValueC = v.Value.ValueC, ValueCtr = v.Value.ValueCtr,
            ValuesPerBand = v.Value.ValuesPerBand.ToArray()
        });
    }

    public IndexesParameters Parameters { get; set; } = new();
    public double[] Bands { get; set; } = [];
    public Dictionary<IndexEnum, IndexValues> Values { get; set; } = new();

    /// <summary>Puts the index per band (at Bands), in place of any value it had.</summary>
    public void AddValue(IndexEnum index, double[] values) =>
        Values[index] = new IndexValues { Id = index, Value = double.NaN, ValuesPerBand = values };

    /// <summary>The index per band; empty when it was not computed.</summary>
    public double[] GetValue(IndexEnum index) => Values.TryGetValue(index, out var v) ? v.ValuesPerBand : [];

    /// <summary>The single-number value of each computed index that rates the given kind of noise.</summary>
    public Dictionary<IndexEnum, double> GetGlobalIndexes(NoiseType noiseType) =>
        Values.Where(v => v.Key.ToNoiseType() == noiseType && !double.IsNaN(v.Value.Value))
            .ToDictionary(v => v.Key, v => v.Value.Value);

    /// <summary>0 when both hold the same indexes with the same values per band and single numbers, 1 otherwise.</summary>
    public int CompareTo(IndexesValues other)
    {
        bool uguali = other != null && Values.Count == other.Values.Count && Values.All(v =>
            other.Values.TryGetValue(v.Key, out var o) && o.ValuesPerBand.SequenceEqual(v.Value.ValuesPerBand)
            && o.Value.Equals(v.Value.Value) && o.ValueC.Equals(v.Value.ValueC) && o.ValueCtr.Equals(v.Value.ValueCtr));
        return uguali ? 0 : 1;
    }
}
