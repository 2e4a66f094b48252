using MiriLia.NsModules.Db;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>
/// A service equipment (UNI EN ISO 16032 / ISO 10052) heard in the receiving room R1, with its
/// measurement slots.
/// </summary>
[JsonObject(IsReference = true)]
public class BuildingEquipment : ViewModelBase, IBuildingElement, IBuildingReport
{
    public const int NUMERO_MISURE = 4;

    public BuildingEquipment()
    {
        Misure = Enumerable.Range(0, NUMERO_MISURE).Select(i => new MisureImpianto(this, i)).ToArray();
    }

    public BuildingEquipment(Room room) : this()
    {
        R1 = room;
    }

    /// <summary>A copy with a new id and empty measurement slots.</summary>
    public BuildingEquipment(BuildingEquipment src) : this(src.R1)
    {
        Name = src.Name;
        Description = src.Description;
        Tipologia = src.Tipologia;
        R2 = src.R2;
    }

    private PlantClass _tipologia;
    private string _name;

    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get => _name; set { _name = value; OnPropertyChanged(nameof(Name)); } }
    public string Description { get; set; }
    public PlantClass Tipologia { get => _tipologia; set { _tipologia = value; OnPropertyChanged(nameof(Tipologia)); } }
    public Room R1 { get; set; }
    public Room R2 { get; set; }
    public MisureImpianto[] Misure { get; set; }
    public EquipmentIndexes Indexes { get; set; } = new();
    [JsonIgnore]
    public string Display => $"{Name} ({Tipologia.ToDescription()})";
    [JsonIgnore]
    public Room Ricevente => R1;
    [JsonIgnore]
    public Room Emittente => R2;
    [JsonIgnore]
    public double Area => 0;
    [JsonIgnore]
    public NoiseType NoiseType => Tipologia.ToEquipmentNoiseType() == EquipmentNoiseType.CalpestioImpiantiInDotazioniServizio
        ? NoiseType.AssoluteImpactNoiseLevel : NoiseType.AbsoluteContinuousNoiseLevel;
    [JsonIgnore]
    public IEnumerable<SourcePosition> Posizioni => Enumerable.Empty<SourcePosition>();

    public string GetPath(string separator = null) =>
        string.Join(separator ?? "\\", new[] { R1?.Parent?.Name, R1?.Name, Name }.Where(s => s != null));

    public IEnumerable<MeasureDoc> GetMeasures() => Misure.SelectMany(m => m.Misure);

    public BuildingPartition GetPartition() => null;

    public SourcePosition GetPosition() => null;

    [JsonIgnore]
    /// <summary>True when the equipment has a name and the room it is heard in.</summary>
    public bool Valid => !string.IsNullOrWhiteSpace(Name) && R1 != null;

    public bool IsComplete => Misure.Take(2).Any(m => m.IsComplete);

    [JsonIgnore]
    public List<IndexValues> IndexesReview { get; set; } = new();

    public IEnumerable<double> GetBands() =>
        GetMeasures().OfType<OctaveMeasureDoc>().SelectMany(m => m.bands).Distinct().OrderBy(b => b);

    /// <summary>
    /// The background levels per band: each band of the background measurement (the background slot)
    /// with the column of the time history at its place.
    /// </summary>
    public Dictionary<double, double[]> GetFondo(TimeHistory fondo)
    {
        var bands = Misure[(int)MisuraTipoEnum.Fondo].Misure.OfType<OctaveMeasureDoc>().FirstOrDefault()?.bands ?? new();
        return bands.Select((b, i) => (b, i)).Where(x => fondo.Values.All(v => x.i < v.Length))
            .ToDictionary(x => x.b, x => fondo.Values.Select(v => v[x.i]).ToArray());
    }

    public override string ToString() => Display;
}
