using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules;

/// <summary>
/// A partition surveyed between a receiving room (R1) and a source room (R2), for one kind of
/// noise, with its source positions.
/// </summary>
[JsonObject(IsReference = true)]
public class BuildingPartition : ViewModelBase, IBuildingElement, IBuildingReport, IIndexesContainer
{
    private List<IndexValues> _indexesReview = new();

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
    /// <summary>Floor plan with the partition highlighted.</summary>
    public System.Drawing.Bitmap? Map { get; set; }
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
    /// Puts the measurement in the source position it was taken at, which comes into being when the
    /// partition does not have it yet.
    /// </summary>
    public void AddMeasure(OctaveMeasureDoc omd, MeasureType measureType, string sourcePosition)
    {
        (Posizioni.FirstOrDefault(p => p.Name == sourcePosition) ?? AddPosition(sourcePosition)).AddMeasure(omd, measureType);
    }

    public string GetPath(string separator = null) =>
        string.Join(separator ?? "\\", new[] { R1?.Parent?.Name, R1?.Name, Display }.Where(s => s != null));

    public IEnumerable<MeasureDoc> GetMeasures() => Posizioni.SelectMany(p => p.GetMeasures());

    public BuildingPartition GetPartition() => this;

    public SourcePosition GetPosition() => null;

    [JsonIgnore]
    public bool IsComplete => Posizioni.Count > 0 && Posizioni.All(p => p.IsComplete);

    /// <summary>The insulation indexes of all the positions together, in the measured bands and in octaves.</summary>
    public IndexesValues Indexes { get; set; } = new();
    public IndexesValues IndexesOct { get; set; } = new();
    /// <summary>The indexes as the report gives them (InitIndexList); the report tree's grid shows them.</summary>
    [JsonIgnore]
    public List<IndexValues> IndexesReview { get => _indexesReview; set { _indexesReview = value; OnPropertyChanged(nameof(IndexesReview)); } }
    [JsonIgnore]
    public ModifyStatus Status { get; set; }

    /// <summary>The bands of the partition's measurements, from low to high.</summary>
    public IEnumerable<double> GetBands() =>
        GetMeasures().OfType<OctaveMeasureDoc>().SelectMany(m => m.bands).Distinct().OrderBy(b => b);

    /// <summary>
    /// The values (given at valueBands) at the bands; NaN at a band they lack. Levels are given at
    /// the position's BandeLivelli, reverberation times at the keys of its ReverberationTime.
    /// </summary>
    public static double[] FiltraBande(double[] bands, IEnumerable<double> values, IEnumerable<double> valueBands)
    {
        var valori = values?.ToArray() ?? [];
        var bande = valueBands?.ToList() ?? [];
        return bands.Select(b => bande.IndexOf(b) is var i && i >= 0 && i < valori.Length ? valori[i] : double.NaN).ToArray();
    }

    /// <summary>The energy average over the positions of the source room level at each band (ISO 16283-1).</summary>
    public double[] GetLemittente(double[] bands) => MediaPosizioni(bands, p => p.Lemittente, p => p.BandeLivelli, true);

    public double[] GetLricevente(double[] bands) => MediaPosizioni(bands, p => p.Lricevente, p => p.BandeLivelli, true);

    public double[] GetLfondo(double[] bands) => MediaPosizioni(bands, p => p.Lfondo, p => p.BandeLivelli, true);

    /// <summary>The arithmetic mean over the positions of the reverberation time (ms) at each band.</summary>
    public double[] GetRiverberi(double[] bands) => MediaPosizioni(bands, p => p.Riverberi, p => p.ReverberationTime.Keys, false);

    private double[] MediaPosizioni(double[] bands, Func<SourcePosition, double[]> valori, Func<SourcePosition, IEnumerable<double>> bandeValori, bool energetica)
    {
        var perPosizione = Posizioni.Select(p => FiltraBande(bands, valori(p), bandeValori(p))).ToList();
        return bands.Select((b, i) =>
        {
            var v = perPosizione.Select(p => p[i]).Where(double.IsFinite).ToList();
            if (v.Count == 0)
                return double.NaN;
            return energetica ? 10 * Math.Log10(v.Average(x => Math.Pow(10, x / 10))) : v.Average();
        }).ToArray();
    }

    /// <summary>
    /// Gives the indexes of the partition and of its positions their description, their per band
    /// values with the reference curve and the shifted one (through the single-number value at the
    /// reference frequency), and their verdict against the limits of the unit's class.
    /// </summary>
    public void InitIndexList(Dictionary<IndexEnum, string> descrizioni, Dictionary<double, double> riferimentoAereo,
        Dictionary<double, double> riferimentoImpatto, IEnumerable<(IndexEnum? Key, LimitForClass limit)> limiti)
    {
        IndexesReview = IndexList(Indexes, descrizioni, riferimentoAereo, riferimentoImpatto, limiti);
        foreach (var p in Posizioni)
            p.IndexesReview = IndexList(p.Indexes, descrizioni, riferimentoAereo, riferimentoImpatto, limiti);
    }

    private static List<IndexValues> IndexList(IndexesValues indexes, Dictionary<IndexEnum, string> descrizioni,
        Dictionary<double, double> riferimentoAereo, Dictionary<double, double> riferimentoImpatto, IEnumerable<(IndexEnum? Key, LimitForClass limit)> limiti)
    {
        var frequenza = indexes.Parameters.ReferenceFrequency ?? 500;
        // Impact values in octaves (as InsulationIndexes rates them) meet the octave reference curve, read at 500 Hz less 5 dB
        // (ISO 717-2); the airborne octave curve has the third-octave values at the octave bands.
        bool ottave = indexes.Bands.Length <= 5;
        var list = new List<IndexValues>();
        foreach (var item in indexes.Values.Values.Where(v => !double.IsNaN(v.Value)))
        {
            bool impatto = item.Id.ToNoiseType() == NoiseType.Impact;
            var riferimento = ottave && impatto ? Configurator.GetReferenceByIndex(item.Id, indexes.Bands).ToDictionary(r => r.Key, r => r.Value.Octave) : impatto ? riferimentoImpatto : riferimentoAereo;
            var spostamento = riferimento != null && riferimento.TryGetValue(frequenza, out var r) ? item.Value + (ottave && impatto ? 5 : 0) - r : 0;
            item.Description = descrizioni?.GetValueOrDefault(item.Id) ?? item.Description;
            item.Values = indexes.Bands.Zip(item.ValuesPerBand, (b, v) => new BandValue { Band = b, Value = v }).ToList();
            item.Reference = indexes.Bands.Select(b => riferimento != null && riferimento.TryGetValue(b, out var v) ? new BandValue { Band = b, Value = v } : null).ToList();
            item.ShiftedReference = item.Reference.Select(v => v == null ? null : new BandValue { Band = v.Band, Value = v.Value + spostamento }).ToList();
            item.SetCompliance(limiti?.FirstOrDefault(l => l.Key == item.Id).limit?.Value);
            list.Add(item);
        }
        return list;
    }

    public override string ToString() => Display;
}
