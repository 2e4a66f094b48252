using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>A unit of the building: its rooms and the building class its limits are taken for.</summary>
[JsonObject(IsReference = true)]
public class Apartment
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; }
    public string Description { get; set; }
    /// <summary>The lowest floor of the unit and the number of floors it spans.</summary>
    public int Floor { get; set; }
    public int Floors { get; set; } = 1;
    /// <summary>Number of underground floors the unit spans.</summary>
    public int SubFloors { get; set; }
    public List<Room> Rooms { get; set; } = new();
    public ClasseTerritoriale ClasseEdificio { get; set; }
    [JsonIgnore]
    public string ClasseEdificioId => ClasseEdificio?.Id;
    [JsonIgnore]
    public string Display => Name;
    [JsonIgnore]
    public string DisplayPartitions => string.Join(", ", Rooms.SelectMany(r => r.Partitions).Select(p => p.Display));

    public string GetPath(string separator = null) => Name;

    /// <summary>Keeps the unit's class when the standard has it, otherwise takes the standard's first class.</summary>
    public void InitClasseEdificio(IEnumerable<ClasseTerritoriale> classi) =>
        ClasseEdificio = classi.FirstOrDefault(c => c.Id == ClasseEdificioId) ?? classi.FirstOrDefault();

    /// <summary>The equipment standard can still change while no equipment of the unit has measurements.</summary>
    public bool CanSelectEquipmentNorm() => Rooms.SelectMany(r => r.Impianti).All(e => !e.GetMeasures().Any());

    /// <summary>
    /// Prepares the indexes of the unit's partitions for the report against the limits of the
    /// unit's class in the standard, and the levels of its equipment.
    /// </summary>
    public void InitIndexes(Dictionary<IndexEnum, string> descrizioni, Dictionary<double, double> riferimentoAereo,
        Dictionary<double, double> riferimentoImpatto, NormativaBuilding normativa)
    {
        var limiti = normativa?.Indexes.SelectMany(i => i.Limits, (index, limit) => (index.Key, limit))
            .Where(x => x.limit.ClassId == ClasseEdificioId).ToList();
        foreach (var room in Rooms)
        {
            foreach (var partition in room.Partitions)
                partition.InitIndexList(descrizioni, riferimentoAereo, riferimentoImpatto, limiti);
            foreach (var equipment in room.Impianti)
            {
                equipment.IndexesReview = equipment.Indexes.GetLevelIndexes().Where(l => !double.IsNaN(l.Value))
                    .Select(l => new IndexValues { Id = l.Key, Value = l.Value, Description = descrizioni?.GetValueOrDefault(l.Key) }).ToList();
                foreach (var index in equipment.IndexesReview)
                    index.SetCompliance(limiti?.FirstOrDefault(l => l.Key == index.Id).limit?.Value);
            }
        }
    }

    /// <summary>Drops the indexes the report gave: new empty lists, so that the lists the report tree shows are not emptied.</summary>
    public void ClearIndexList()
    {
        foreach (var partition in Rooms.SelectMany(r => r.Partitions))
        {
            partition.IndexesReview = new();
            foreach (var p in partition.Posizioni)
                p.IndexesReview = new();
        }
        foreach (var equipment in Rooms.SelectMany(r => r.Impianti))
            equipment.IndexesReview = new();
    }

    public override string ToString() => Name;
}
