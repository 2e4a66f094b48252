using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>
/// The surveyed building: its units with their rooms, partitions and equipment, the standards it
/// is measured and rated by, and the spectra and frequency range used.
/// </summary>
public class Building
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int NumFloors { get; set; }
    public int NumSubFloors { get; set; }
    /// <summary>Floor plan image of each floor, by floor number.</summary>
    public Dictionary<int, System.Drawing.Bitmap> Map { get; set; } = new();
    public List<Apartment> Apartments { get; set; } = new();
    public string NormativaMisuraName { get; set; }
    public string NormativaEquipmentName { get; set; }
    public string NormativaValutazioneName { get; set; }
    public string RiferimentoNormativoName { get; set; }
    public SpectreType SpectreType { get; set; }
    public SpectreType EquipmentSpectreType { get; set; }
    public double LowFrequencyBand { get; set; } = 50;
    public double HighFrequencyBand { get; set; } = 5000;
    public bool EquipmentLowFrequency { get; set; }
    public bool EquipmentHighFrequency { get; set; }
    /// <summary>The sessions the building wizard downloaded, to become the project's documents.</summary>
    [Newtonsoft.Json.JsonIgnore]
    public List<Dl5> Misurazioni { get; set; } = new();

    public static IEnumerable<Room> GetAllRoom(IEnumerable<Apartment> apartments) => apartments.SelectMany(a => a.Rooms);

    public static IEnumerable<BuildingPartition> GetAllPartitions(IEnumerable<Apartment> apartments) =>
        GetAllRoom(apartments).SelectMany(r => r.Partitions);

    public static IEnumerable<BuildingEquipment> GetAllEquipments(IEnumerable<Apartment> apartments) =>
        GetAllRoom(apartments).SelectMany(r => r.Impianti);

    /// <summary>The rooms a partition of the given room can face: every other room of the building.</summary>
    public static IEnumerable<Room> GetAllSuitableRooms(IEnumerable<Apartment> apartments, Room room) =>
        GetAllRoom(apartments).Where(r => r != room);

    /// <summary>
    /// The unit, room, partition, equipment or source position with this id; otherwise the
    /// measurement slot that holds the measurement with this id; null when there is none.
    /// </summary>
    public object GetElementById(string id)
    {
        var rooms = GetAllRoom(Apartments).ToList();
        var partitions = rooms.SelectMany(r => r.Partitions).ToList();
        var equipments = rooms.SelectMany(r => r.Impianti).ToList();
        var positions = partitions.SelectMany(p => p.Posizioni).ToList();
        return (object)Apartments.FirstOrDefault(a => a.Id == id)
            ?? (object)rooms.FirstOrDefault(r => r.Id == id)
            ?? (object)partitions.FirstOrDefault(p => p.Id == id)
            ?? (object)equipments.FirstOrDefault(e => e.Id == id)
            ?? (object)positions.FirstOrDefault(p => p.Id == id)
            ?? (object)positions.SelectMany(p => p.Misure).FirstOrDefault(m => m.Misure.Any(md => md.Id == id))
            ?? equipments.SelectMany(e => e.Misure).FirstOrDefault(m => m.Misure.Any(md => md.Id == id));
    }

    /// <summary>Takes the measurement off every position and equipment slot of the building.</summary>
    public void RemoveMisura(MeasureDoc md)
    {
        var rooms = GetAllRoom(Apartments).ToList();
        if (md is OctaveMeasureDoc omd)
            foreach (var mp in rooms.SelectMany(r => r.Partitions).SelectMany(p => p.Posizioni).SelectMany(p => p.Misure))
                mp.RemoveMisura(omd);
        foreach (var mi in rooms.SelectMany(r => r.Impianti).SelectMany(e => e.Misure))
            mi.RemoveMisura(md);
    }

    /// <summary>
    /// The sessions given to positions in the building wizard, once documents, become the measures
    /// of their positions: a session dropped on a position (kept in TempMeasurements) gives it the
    /// octave and third-octave measures of its document; an assigned entry (cloud session and
    /// measure ids, no stored series) is replaced by the documents' measures of the same cloud ids.
    /// </summary>
    public void CollegaMisure(IEnumerable<Document> documenti)
    {
        // The measures of the session's document added last (an edited building's project may hold an older one).
        var docs = documenti.ToList();
        IEnumerable<OctaveMeasureDoc> DellaSessione(string id) =>
            docs.LastOrDefault(d => d.Misure.Any(m => m.CloudSessionId == id))?.Misure.OfType<OctaveMeasureDoc>() ?? [];
        foreach (var mp in GetAllPartitions(Apartments).SelectMany(p => p.Posizioni).SelectMany(sp => sp.Misure))
        {
            foreach (var dl5 in mp.TempMeasurements.Values)
                DellaSessione(dl5.id).ToList().ForEach(mp.AddOctave);
            mp.TempMeasurements.Clear();
            foreach (var assegnata in mp.Misure.Where(m => m.CloudSessionId != null && !docs.Any(d => d.Misure.Any(dm => dm.Id == m.Id))).ToList())
            {
                var scaricate = DellaSessione(assegnata.CloudSessionId).Where(m => m.CloudMeasureId == assegnata.CloudMeasureId).ToList();
                if (scaricate.Count == 0)
                    continue;
                mp.RemoveMisura(assegnata);
                scaricate.ForEach(mp.AddOctave);
            }
        }
    }

    /// <summary>A spectrum fits the partitions when its bands are those the building is surveyed in.</summary>
    public bool IsCompatibleSpectreForReverberation(OctaveMeasureDoc omd) => omd.Third != (SpectreType == SpectreType.Octave);

    /// <summary>A spectrum fits the equipment when its bands are those the equipment is rated in.</summary>
    public bool IsCompatibleSpectreForEquipment(OctaveMeasureDoc omd) => omd.Third != (EquipmentSpectreType == SpectreType.Octave);
}
