using MiriLia.NsModules.Db;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>
/// The measurements of one kind (source level, receiving level, background, reverberation) taken
/// at a source position.
/// </summary>
[JsonObject(IsReference = true)]
public class MisurePosizione : IBuildingElement, INotifyPropertyChanged
{
    public MisurePosizione()
    {
    }

    public MisurePosizione(SourcePosition position, MeasureType measureType)
    {
        Position = position;
        MeasureType = measureType;
    }

    public SourcePosition Position { get; set; }
    public MeasureType MeasureType { get; set; }
    public List<OctaveMeasureDoc> Misure { get; set; } = new();
    /// <summary>
    /// The measurements as the building tree shows them: a copy of Misure, made at the first reading
    /// (also for a position read back from storage) and again by AllineaMisure2, which the tree is told of.
    /// </summary>
    [JsonIgnore]
    public ObservableCollection<OctaveMeasureDoc> Misure2 { get => _misure2 ??= new(Misure); set { _misure2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Misure2))); } }
    private ObservableCollection<OctaveMeasureDoc> _misure2;

    public event PropertyChangedEventHandler PropertyChanged;
    public bool IsHidden { get; set; }
    /// <summary>Sessions assigned to the position whose parsing is deferred, by session id.</summary>
    [JsonIgnore]
    public Dictionary<string, Dl5> TempMeasurements { get; } = new();
    /// <summary>Decays set by hand, per measurement id and band, of the interrupted source and of the impulse response.</summary>
    public Dictionary<string, Dictionary<double, Decadimento>> DecadimentiSource { get; set; } = new();
    public Dictionary<string, Dictionary<double, Decadimento>> DecadimentiImpulse { get; set; } = new();

    /// <summary>Adds the measurement once: one already there with the same id is not added again.</summary>
    public void AddOctave(OctaveMeasureDoc omd)
    {
        if (omd != null && !Misure.Any(m => m.Id == omd.Id))
            Misure.Add(omd);
        AllineaMisure2();
    }

    public void AddMeasure(OctaveMeasureDoc omd, MeasureType measureType) => AddOctave(omd);

    public void RemoveMisura(OctaveMeasureDoc omd)
    {
        Misure.RemoveAll(m => m.Id == omd?.Id);
        AllineaMisure2();
    }

    public void ClearMisure()
    {
        Misure.Clear();
        AllineaMisure2();
    }

    /// <summary>Makes the observable copy hold the same measurements as Misure.</summary>
    public void AllineaMisure2() => Misure2 = new ObservableCollection<OctaveMeasureDoc>(Misure);

    public string GetPath(string separator = null) => Position?.GetPath(separator);

    public IEnumerable<MeasureDoc> GetMeasures() => Misure;

    public BuildingPartition GetPartition() => Position?.Partition;

    public SourcePosition GetPosition() => Position;

    [JsonIgnore]
    public bool IsComplete => Misure.Count > 0;
}
