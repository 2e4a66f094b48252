using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.F;
using MiriLia.NsModules.Model.GraphQLCodeGen.Types;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;
using NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The building wizard's building, saved and reopened: the rooms and partitions added in it, their
/// source positions, and the sessions given to the positions on its Measures page, which after
/// Finish are the measures of the project's stored documents (IsolationMainVM.NuovoProgetto:
/// AddDocuments, then Building.CollegaMisure).
/// </summary>
[Collection("TimeSerie.DatabaseFolder")]
public class BuildingWizardTests : IClassFixture<CloudServiceFixture>
{
    private readonly CloudServiceFixture _cloud;

    public BuildingWizardTests(CloudServiceFixture cloud) => _cloud = cloud;

    /// <summary>The session's octave spectra, downloaded as the wizard's pages download a session's category.</summary>
    private Dl5 Scarica(out string categoria)
    {
        var nsc = _cloud.Scarica(s => s.timeOctaveMeasures[0], new DateTime(2024, 5, 1, 12, 0, 0), new DateTime(2024, 5, 1, 14, 0, 0), out var session);
        categoria = session.timeOctaveMeasures[0].id;
        return nsc.Misurazioni.Values.Single();
    }

    private static Project SalvaERiapri(Project project)
    {
        var session = TimeSerie.OpenSession();
        TimeSerie.SaveProject(project, true, session);
        TimeSerie.SaveChanges(session);
        TimeSerie.CloseSession(session);
        return TimeSerie.LoadProjects(Modules.NsBuilding).Single(p => p.Id == project.Id);
    }

    [Fact]
    public void SessioniDateAllePosizioniNelWizardSonoMisureDiDocumentiSalvati()
    {
        var dl5 = Scarica(out var categoria);

        // The wizard's unit and room, a room added in the rooms grid and a partition added in the
        // partitions grid, attached as UpdatedRoomCommand and UpdatedPartitionCommand do, with the
        // first position AddPartitionCommand gives it.
        var unita = new Apartment { Name = "A0" };
        var r0 = new Room(true) { Name = "R0", Parent = unita };
        unita.Rooms = [r0];
        var r1 = new Room(true) { Name = "R1" };
        r1.Parent = unita;
        unita.Rooms.Add(r1);
        var parete = new BuildingPartition(PartitionType.Floor) { R1 = r1, R2 = r0 };
        var posizione = parete.AddPosition("S1");
        r1.Partitions.Add(parete);
        var building = new Building { Id = "B30", Name = "Edificio_1", Apartments = [unita] };

        // Dropped on the receiving room's slot (BuildingTreeVM.DownloadedMeasure, deferred) and
        // assigned to the source room's slot (BuildingSettingsVM.AssegnaMisure: cloud ids only).
        posizione.Misure[1].TempMeasurements.Add(dl5.id + "_1_2", dl5);
        posizione.Misure[0].Misure = [new OctaveMeasureDoc { CloudMeasureId = categoria, CloudSessionId = dl5.id, CloudWorkspace = "ws-rumore", name = "LEQ", Id = "Facciata nord - LEQ" }];

        // Finish: the sessions become the project's documents (NsProject.AddDocuments), then the positions' measures.
        var project = new Project { Id = "progetto-30", Name = building.Name, Module = Modules.NsBuilding, Building = building };
        project.Documenti.Add(TimeSerie.LoadDl5(project.Id, dl5.name, dl5));
        building.CollegaMisure(project.Documenti);

        var riaperto = SalvaERiapri(project);
        var documento = riaperto.Documenti.Single();
        var unitaRiaperta = riaperto.Building.Apartments.Single();
        Assert.Equal(["R0", "R1"], unitaRiaperta.Rooms.Select(r => r.Name));
        var posizioneRiaperta = unitaRiaperta.Rooms[1].Partitions.Single().Posizioni.Single();
        Assert.Equal("S1", posizioneRiaperta.Name);
        foreach (var slot in posizioneRiaperta.Misure.Take(2))
        {
            var misura = Assert.Single(slot.Misure);
            Assert.Same(documento, misura.Document);
            Assert.Equal((categoria, dl5.id), (misura.CloudMeasureId, misura.CloudSessionId));
            var th = TimeSerie.GetTimeHistoryByDocId4(misura.Document.Id, misura.measureId, 1000, true);
            Assert.Equal([[60.1, 58.3, 52.0], [62.5, 59.0, 53.4]], th.Values);
        }
    }

    [Fact]
    public void MisuraDiUnaPosizioneNuovaLaCreaNellaParete()
    {
        var unita = new Apartment { Name = "A0" };
        var r0 = new Room(true) { Name = "R0", Parent = unita };
        var r1 = new Room(true) { Name = "R1", Parent = unita };
        unita.Rooms = [r0, r1];
        var parete = new BuildingPartition(PartitionType.Floor) { R1 = r1, R2 = r0 };
        r1.Partitions.Add(parete);

        // As IsolationProject.SetMeasurements gives a partition a measurement taken at source position S2.
        parete.AddMeasure(new OctaveMeasureDoc { Id = "L2", name = "L2", bands = [125, 250] }, MeasureType.Receiver, "S2");

        var riaperto = SalvaERiapri(new Project { Id = "progetto-30b", Name = "Edificio_2", Module = Modules.NsBuilding, Building = new Building { Apartments = [unita] } });
        var posizione = riaperto.Building.Apartments[0].Rooms[1].Partitions.Single().Posizioni.Single();
        Assert.Equal("S2", posizione.Name);
        Assert.Equal(["L2"], posizione.Misure[1].Misure.Select(m => m.Id));
    }

    [Fact]
    public void NomiPredefinitiInOrdineDiNumero()
    {
        // BuildingSettingsVM.GetDefName sorts the stored projects with these names and adds one to the last.
        var nomi = new List<string> { "Edificio_9", "Edificio_10", "Edificio_2" };
        nomi.Sort(ConfrontoNomi.Confronta);
        Assert.Equal(["Edificio_2", "Edificio_9", "Edificio_10"], nomi);
    }
}
