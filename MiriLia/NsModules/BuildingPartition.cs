using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules;

/// <summary>
/// A partition surveyed between a receiving room (R1) and a source room (R2), for one kind of
/// noise, with its source positions.
/// </summary>
[JsonObject(IsReference = true)]
public class BuildingPartition : IBuildingElement, IBuildingReport
{
    public BuildingPartition()
    {
    }

    public BuildingPartition(PartitionType type)
    {
        Type = type;
    }

    /// <summary>A copy with a new id and new, empty source positions of the same names.</summary>
    public BuildingPartition(BuildingPartition src)
    {
        Type = src.Type;
        NoiseType = src.NoiseType;
        Area = src.Area;
        Description = src.Description;
        R1 = src.R1;
        R2 = src.R2;
        foreach (var p in src.Posizioni)
            AddPosition(p.Name);
    }

    public string Id { get; set; } = Guid.NewGuid().ToString();
    public PartitionType Type { get; set; }
    public NoiseType NoiseType { get; set; }
    /// <summary>Surface of the partition in m².</summary>
    public double Area { get; set; }
    public string Description { get; set; }
    public Room R1 { get; set; }
    public Room R2 { get; set; }
    [JsonIgnore]
    public string R1Id => R1?.Id;
    [JsonIgnore]
    public string R2Id => R2?.Id;
    /// <summary>The measurement standard the partition is analysed by, taken from the settings.</summary>
    [JsonIgnore]
    public NormativaBuilding Normativa { get; set; }
    public List<SourcePosition> Posizioni { get; set; } = new();
    IEnumerable<SourcePosition> IBuildingReport.Posizioni => Posizioni;
    [JsonIgnore]
    public IEnumerable<SourcePosition> PosizioniComplete => Posizioni.Where(p => p.IsComplete);
    [JsonIgnore]
    public Room Ricevente => R1;
    [JsonIgnore]
    public Room Emittente => R2;
    [JsonIgnore]
    public string Display => $"{R2?.Name} → {R1?.Name} ({NoiseType})";

    /// <summary>Takes, among the given standards, the one with this name; none when no standard has it.</summary>
    public void InitNormativa(string name, IEnumerable<NormativaBuilding> normative) =>
        Normativa = normative?.FirstOrDefault(n => n.Name == name);

    public SourcePosition AddPosition(string name)
    {
        var position = new SourcePosition { Name = name, Partition = this };
        Posizioni.Add(position);
        return position;
    }

    /// <summary>
    /// Puts the measurement in the source position it was taken at; a measurement of a position
    /// the partition does not have is not added.
    /// </summary>
    public void AddMeasure(OctaveMeasureDoc omd, MeasureType measureType, string sourcePosition)
    {
        Posizioni.FirstOrDefault(p => p.Name == sourcePosition)?.AddMeasure(omd, measureType);
    }

    public string GetPath(string separator = null) =>
        string.Join(separator ?? "\\", new[] { R1?.Parent?.Name, R1?.Name, Display }.Where(s => s != null));

    public IEnumerable<MeasureDoc> GetMeasures() => Posizioni.SelectMany(p => p.GetMeasures());

    public BuildingPartition GetPartition() => this;

    public SourcePosition GetPosition() => null;

    [JsonIgnore]
    public bool IsComplete => Posizioni.Count > 0 && Posizioni.All(p => p.IsComplete);

    public override string ToString() => Display;
}
