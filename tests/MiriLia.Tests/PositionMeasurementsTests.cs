using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The measurements chosen for a source position replace those it held and are stored with the
/// project, as IsolationProject.SetMeasurements does for a selected position (ClearMisure, then
/// AddMeasure with the type NsMisuraViewWithType gives each measurement).
/// </summary>
[Collection("TimeSerie.DatabaseFolder")]
public class PositionMeasurementsTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "MiriLiaTests", Guid.NewGuid().ToString());
    private readonly string _oldFolder = TimeSerie.DatabaseFolder;

    public PositionMeasurementsTests() => TimeSerie.DatabaseFolder = _folder;

    public void Dispose()
    {
        TimeSerie.DatabaseFolder = _oldFolder;
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    /// <summary>A unit A1 whose living room has a partition (airborne) from its bedroom, with the source position P1.</summary>
    internal static BuildingPartition Parete()
    {
        var unita = new Apartment { Name = "A1" };
        var ricevente = new Room(true) { Name = "Soggiorno", Parent = unita };
        var emittente = new Room(true) { Name = "Camera", Parent = unita };
        unita.Rooms.AddRange([ricevente, emittente]);
        var parete = new BuildingPartition(PartitionType.Vertical) { R1 = ricevente, R2 = emittente, NoiseType = NoiseType.Airborne };
        ricevente.Partitions.Add(parete);
        parete.AddPosition("P1");
        return parete;
    }

    private static OctaveMeasureDoc Spettro(string id, double period) =>
        new() { Id = id, name = id, Third = true, period = period, spectreType = "AVG", bands = [100, 125, 160] };

    [Fact]
    public void MisureAssegnateAllaPosizioneSostituisconoLePrecedentiESonoSalvate()
    {
        var parete = Parete();
        var posizione = parete.Posizioni[0];
        posizione.AddMeasure(Spettro("L2-old", 1000), MeasureType.Receiver);

        // The types as the measurement list gives them: the document's own, or a decay for a
        // spectrum sampled faster than once a second.
        var scelte = new (OctaveMeasureDoc Doc, MeasureType Tipo)[]
        {
            (Spettro("L2", 1000), MeasureType.Receiver),
            (Spettro("B2", 1000), MeasureType.Misura_di_rumore_di_fondo),
            (Spettro("T2", 20), NoiseStudioConnection.GetMeasureType(20, MeasureType.NULL)),
        };
        posizione.ClearMisure();
        foreach (var (doc, tipo) in scelte)
            posizione.AddMeasure(doc, tipo);

        var project = new Project { Name = "Collaudo", Module = Modules.NsIsolation, Building = new Building { Id = "B1", Apartments = [parete.R1.Parent] } };
        var session = TimeSerie.OpenSession();
        TimeSerie.SaveProject(project, true, session);
        TimeSerie.SaveChanges(session);
        TimeSerie.CloseSession(session);

        var caricata = Assert.Single(TimeSerie.LoadProjects(Modules.NsIsolation)).Building.Apartments[0].Rooms[0].Partitions[0].Posizioni.Single();
        // Slots in order: source room, receiving room, background, reverberation.
        Assert.Equal([[], ["L2"], ["B2"], ["T2"]], caricata.Misure.Select(m => m.Misure.Select(d => d.Id).ToArray()));
        Assert.Equal([MeasureType.Emitter, MeasureType.Receiver, MeasureType.ReceiverBGN, MeasureType.Reverbation], caricata.Misure.Select(m => m.MeasureType));
        Assert.Same(caricata, caricata.Misure[2].Position);
    }
}
