using Newtonsoft.Json;

namespace MiriLia.NsUtility;

/// <summary>What a building standard is for: measuring, rating service equipment, or evaluating.</summary>
public enum NormativaBuildingType
{
    Misurazione,
    Impianto,
    Valutazione,
}

/// <summary>
/// A measurement or rating standard (e.g. UNI EN ISO 16283-1, ISO 16032): its frequency range and
/// the indexes it gives.
/// </summary>
public class NormativaBuilding
{
    public string Name { get; set; }
    public NormativaBuildingType Type { get; set; }
    public List<SpectreType> Spectre { get; set; } = new();
    public double[] LowFrequencies { get; set; } = Array.Empty<double>();
    public double[] HighFrequencies { get; set; } = Array.Empty<double>();
    public double[] MediumFrequencies { get; set; } = Array.Empty<double>();
    public double FirstFrequency { get; set; }
    public double LastFrequency { get; set; }
    /// <summary>Reference absorption area (m²) and reverberation time (s) the levels are normalised to, and the frequency of the single number.</summary>
    public double A0D { get; set; }
    public double A0L { get; set; }
    public double T0D { get; set; }
    public double ReferenceFrequency { get; set; }
    public double SogliaDifferenza1 { get; set; }
    public double SogliaDifferenza2 { get; set; }
    public double SogliaDifferenzaMin { get; set; }
    public List<IndexDescription> Indexes { get; set; } = new();

    /// <summary>The standard as a report names it for a kind of noise: its name with the indexes it gives for that noise.</summary>
    public string DisplayFromNoiseType(NoiseType noiseType)
    {
        var indici = Indexes.Where(i => i.Type == noiseType).Select(i => i.Code).ToList();
        return indici.Count == 0 ? Name : $"{Name} ({string.Join(", ", indici)})";
    }

    /// <summary>
    /// This standard with the limits per class of the reference standard for the indexes it rates,
    /// adding those this standard lacks; its other indexes stay, with no limit. A copy: the standard
    /// itself (as the settings keep it) is left as it is.
    /// </summary>
    public NormativaBuilding InitLimits(StandardIndex riferimento)
    {
        var copia = JsonConvert.DeserializeObject<NormativaBuilding>(JsonConvert.SerializeObject(this));
        foreach (var index in copia.Indexes)
            index.Limits = riferimento?.Indexes.FirstOrDefault(i => i.EqualsCodeRaw(index.Code))?.Limits.ToList() ?? new();
        copia.Indexes.AddRange((riferimento?.Indexes ?? []).Where(i => !copia.Indexes.Any(x => x.EqualsCodeRaw(i.Code)))
            .Select(i => new IndexDescription { Code = i.Code, Description = i.Description, Type = i.Type, Limits = i.Limits.ToList() }).ToList());
        return copia;
    }
}
