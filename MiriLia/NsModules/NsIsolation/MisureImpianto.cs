using MiriLia.NsModules.Db;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>One measurement slot of a service equipment; Id is the slot's index (0 broadband, 1 levels, 2 reverberation, 3 background).</summary>
[JsonObject(IsReference = true)]
public class MisureImpianto : IBuildingElement, INotifyPropertyChanged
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
    /// <summary>The measurements as the building tree shows them: a copy of Misure, made again on each change, which the tree is told of.</summary>
    [JsonIgnore]
    public ObservableCollection<MeasureDoc> Misure2 { get => _misure2 ??= new(Misure); private set { _misure2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Misure2))); } }
    private ObservableCollection<MeasureDoc> _misure2;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>Adds the measurement once: one already there with the same id is not added again.</summary>
    public void AddMeasure(MeasureDoc md)
    {
        if (md != null && !Misure.Any(m => m.Id == md.Id))
            Misure.Add(md);
        Misure2 = new ObservableCollection<MeasureDoc>(Misure);
    }

    public void RemoveMisura(MeasureDoc md)
    {
        Misure.RemoveAll(m => m.Id == md?.Id);
        Misure2 = new ObservableCollection<MeasureDoc>(Misure);
    }

    public void RemoveAllMisure()
    {
        Misure.Clear();
        Misure2 = new ObservableCollection<MeasureDoc>(Misure);
    }

    public string GetPath(string separator = null) => Impianto?.GetPath(separator);

    public IEnumerable<MeasureDoc> GetMeasures() => Misure;

    public BuildingPartition GetPartition() => null;

    public SourcePosition GetPosition() => null;

    [JsonIgnore]
    public bool IsComplete => Misure.Count > 0;
}
