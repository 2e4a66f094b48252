using MiriLia.NsModules.Db;
using Newtonsoft.Json;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>One measurement slot of a service equipment; Id is the slot's number, from 1.</summary>
[JsonObject(IsReference = true)]
public class MisureImpianto : IBuildingElement
{
    public MisureImpianto()
    {
    }

    public MisureImpianto(BuildingEquipment impianto, int id)
    {
        Impianto = impianto;
        Id = id;
    }

    public int? Id { get; set; }
    public BuildingEquipment Impianto { get; set; }
    public List<MeasureDoc> Misure { get; set; } = new();

    /// <summary>Adds the measurement once: one already there with the same id is not added again.</summary>
    public void AddMeasure(MeasureDoc md)
    {
        if (md != null && !Misure.Any(m => m.Id == md.Id))
            Misure.Add(md);
    }

    public void RemoveMisura(MeasureDoc md) => Misure.RemoveAll(m => m.Id == md?.Id);

    public void RemoveAllMisure() => Misure.Clear();

    public string GetPath(string separator = null) => Impianto?.GetPath(separator);

    public IEnumerable<MeasureDoc> GetMeasures() => Misure;

    public BuildingPartition GetPartition() => null;

    public SourcePosition GetPosition() => null;

    [JsonIgnore]
    public bool IsComplete => Misure.Count > 0;
}
