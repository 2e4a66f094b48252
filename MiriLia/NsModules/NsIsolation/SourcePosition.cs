using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>
/// A source position of a partition survey. Its four slots hold, in order, the source room
/// levels, the receiving room levels, the receiving room background and the reverberation
/// decays.
/// </summary>
[JsonObject(IsReference = true)]
public class SourcePosition : IBuildingElement, IIndexesContainer
{
    public static readonly MeasureType[] TIPI_MISURA =
        { MeasureType.Emitter, MeasureType.Receiver, MeasureType.ReceiverBGN, MeasureType.Reverbation };

    public SourcePosition()
    {
        Misure = TIPI_MISURA.Select(t => new MisurePosizione(this, t)).ToArray();
    }

    /// <summary>
    /// The position an equipment's reverberation is read at: its reverberation slot holds the
    /// equipment's time-history spectra of the reverberation slot.
    /// </summary>
    public SourcePosition(BuildingEquipment be) : this()
    {
        Name = be.Name;
        foreach (var omd in be.Misure[2].Misure.OfType<OctaveMeasureDoc>().Where(m => m.CouldBeReverberation))
            AddMeasure(omd, MeasureType.Reverbation);
    }

    /// <summary>The position that stands for all the positions of a partition together (IndexesVM selects it by this id).</summary>
    public static SourcePosition CreateGlobalPosition(string name) => new SourcePosition { Id = "#TTTTTT#", Name = name, IsTotal = true };

    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; }
    public bool IsTotal { get; set; }
    public BuildingPartition Partition { get; set; }
    public MisurePosizione[] Misure { get; set; }
    public Dictionary<double, double> ReverberationTime { get; set; } = new();
    public Dictionary<double, double> ReverberationTimeDB { get; set; } = new();
    /// <summary>The insulation indexes of this position, in the measured bands and in octaves.</summary>
    public IndexesValues Indexes { get; set; } = new();
    public IndexesValues IndexesOct { get; set; } = new();
    [JsonIgnore]
    public List<IndexValues> IndexesReview { get; set; } = new();
    /// <summary>The averaged source, receiving and background levels (dB) at BandeLivelli.</summary>
    [JsonIgnore]
    public double[] Lemittente { get; set; } = [];
    [JsonIgnore]
    public double[] Lricevente { get; set; } = [];
    [JsonIgnore]
    public double[] Lfondo { get; set; } = [];
    /// <summary>The bands (Hz) of the levels: those of the standard's range (the levels table's).</summary>
    [JsonIgnore]
    public double[] BandeLivelli { get; set; } = [];
    /// <summary>The reverberation times (ms) in the order of their bands.</summary>
    [JsonIgnore]
    public double[] Riverberi => ReverberationTime.Values.ToArray();

    /// <summary>How the position's reverberation measurements decay (Mixed when they differ).</summary>
    [JsonIgnore]
    public DecayType DecayType { get; set; }
    /// <summary>The dynamic range confirmed for the position's reverberation times.</summary>
    public SettoriDecadimento DinamicaConfermata { get; set; }
    /// <summary>The decays per band of each reverberation measurement, of the interrupted source and of the impulse response.</summary>
    public List<DbSpectreValue> TMaxSource { get; set; } = new();
    public List<DbSpectreValue> TMaxImpulse { get; set; } = new();
    /// <summary>The decays kept in the project, which the analysis starts from.</summary>
    [JsonIgnore]
    public List<DbSpectreValue> TMaxSourceLoaded => TMaxSource;
    [JsonIgnore]
    public List<DbSpectreValue> TMaxImpulseLoaded => TMaxImpulse;

    public void AggiornaT60(List<DbSpectreValue> source, List<DbSpectreValue> impulse)
    {
        TMaxSource = source;
        TMaxImpulse = impulse;
    }

    /// <summary>Whether the instrument named this source position so (case and blanks aside).</summary>
    public bool EqualsToInstr(string posizioneStrumento) =>
        string.Equals(Name?.Replace(" ", ""), posizioneStrumento?.Replace(" ", ""), StringComparison.OrdinalIgnoreCase);

    /// <summary>Includes or leaves out of the averages the measurement with this name in the slot at that place.</summary>
    public void SetMisuraActive(bool active, string misuraName, int tipoMisura)
    {
        foreach (var m in Misure[tipoMisura].Misure.Where(m => m.Label2 == misuraName))
            m.Active = active;
    }

    /// <summary>The decays set by hand for the reverberation measurement with this id, per band (of the impulse response or of the interrupted source).</summary>
    public Dictionary<double, Decadimento> GetDecadimenti(bool impulse, string misuraId) =>
        (impulse ? Misure[3].DecadimentiImpulse : Misure[3].DecadimentiSource).GetValueOrDefault(misuraId);

    /// <summary>Keeps the decay set by hand at the band for the reverberation measurement at the given place of its slot.</summary>
    public void SetDecadimento(SettoriDecadimento dinamica, int misura, bool impulse, double band, Decadimento dec)
    {
        var id = Misure[3].Misure.ElementAtOrDefault(misura)?.Id;
        if (id == null)
            return;
        var decadimenti = impulse ? Misure[3].DecadimentiImpulse : Misure[3].DecadimentiSource;
        if (!decadimenti.ContainsKey(id))
            decadimenti[id] = new();
        decadimenti[id][band] = dec;
    }

    /// <summary>
    /// Puts the measurement in the slot of its kind; background measurements of either spelling
    /// go to the background slot. A measurement of another kind has no slot and is not added.
    /// </summary>
    public void AddMeasure(OctaveMeasureDoc omd, MeasureType measureType)
    {
        var type = measureType switch
        {
            MeasureType.Misura_di_rumore_di_fondo or MeasureType.Background => MeasureType.ReceiverBGN,
            _ => measureType
        };
        var index = Array.IndexOf(TIPI_MISURA, type);
        if (index >= 0)
            Misure[index].AddMeasure(omd, type);
    }

    public void ClearMisure()
    {
        foreach (var m in Misure)
            m.ClearMisure();
    }

    /// <summary>The measurement with the given id in any slot, or null.</summary>
    public OctaveMeasureDoc GetMeasure(string id) =>
        Misure.SelectMany(m => m.Misure).FirstOrDefault(m => m.Id == id);

    public string GetPath(string separator = null) =>
        string.Join(separator ?? "\\", new[] { Partition?.GetPath(separator), Name }.Where(s => s != null));

    public IEnumerable<MeasureDoc> GetMeasures() => Misure.SelectMany(m => m.Misure);

    public BuildingPartition GetPartition() => Partition;

    public SourcePosition GetPosition() => this;

    [JsonIgnore]
    public bool IsComplete => Misure.All(m => m.IsComplete);
}
