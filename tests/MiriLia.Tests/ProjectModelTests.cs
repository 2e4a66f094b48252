/*
 * Checks the isolation project model against the local time-series store and the settings. One
 * test builds an apartment with two rooms, a partition with source position P1 and a WC equipment,
 * places spectra in their slots, saves the project and loads it back, then compares it by JSON and
 * by object identity. Other tests judge index values against the limits of a reference standard's
 * building class, pick the equipment level that its correction selects, and parse a reverberation
 * attachment into a definition and decay rows. Each test points TimeSerie.DatabaseFolder at a
 * fresh temporary folder and restores it in Dispose; the collection definition keeps such classes
 * from running in parallel.
 */
using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.Tests;

/// <summary>Tests that change TimeSerie.DatabaseFolder run one at a time.</summary>
[CollectionDefinition("TimeSerie.DatabaseFolder", DisableParallelization = true)]
public class DatabaseFolderCollection
{
}

/// <summary>
/// Shares the collection so that no other class changing the static TimeSerie.DatabaseFolder runs
/// at the same time.
/// </summary>
[Collection("TimeSerie.DatabaseFolder")]
public class ProjectModelTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty database folder.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "MiriLiaTests", Guid.NewGuid().ToString());
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the folder in use before
    /// the constructor replaces it.
    /// </summary>
    private readonly string _oldFolder = TimeSerie.DatabaseFolder;

    public ProjectModelTests()
    {
        TimeSerie.DatabaseFolder = _folder;
    }

    /// <summary>
    /// Restores the shared folder first, then deletes this test's store with everything inside it;
    /// the Exists check covers a test that never wrote to disk.
    /// </summary>
    public void Dispose()
    {
        TimeSerie.DatabaseFolder = _oldFolder;
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Average spectra are stored as "AVG"; passing false gives "TH", which the round-trip test
    /// uses for the reverberation measurement.
    /// </summary>
    private static OctaveMeasureDoc Spettro(string id, bool average = true) =>
        new() { Id = id, name = id, Third = true, spectreType = average ? "AVG" : "TH", bands = [100, 125, 160] };

    /// <summary>
    /// With TypeNameHandling.Auto a $type is written wherever the runtime type differs from the
    /// declared one, so a spectrum that loads back as a plain MeasureDoc changes the JSON and fails
    /// the comparison.
    /// </summary>
    private static readonly JsonSerializerSettings Json = new() { TypeNameHandling = TypeNameHandling.Auto };

    [Fact]
    public void ProgettoConEdificioEMisureSalvatoERicaricato()
    {
        var unita = new Apartment { Name = "A1", ClasseEdificio = new ClasseTerritoriale { Id = "A", Name = "Residenze" } };
        var ricevente = new Room(true) { Name = "Soggiorno", Parent = unita, Area = 20, Volume = 54 };
        var emittente = new Room(true) { Name = "Camera", Parent = unita, Area = 12, Volume = 32 };
        unita.Rooms.AddRange([ricevente, emittente]);
        var parete = new BuildingPartition(PartitionType.Vertical) { R1 = ricevente, R2 = emittente, NoiseType = NoiseType.Airborne, Area = 10 };
        // Position P1 has to exist before the AddMeasure calls below, which find it by that name.
        parete.AddPosition("P1");
        ricevente.Partitions.Add(parete);
        var impianto = new BuildingEquipment(ricevente) { Name = "WC", Tipologia = PlantClass.WaterCloset };
        ricevente.Impianti.Add(impianto);
        var building = new Building { Id = "B1", Name = "Via Roma 1", Apartments = [unita], SpectreType = SpectreType.Third_Octave };

        // The measurements go where IsolationProject.SetMeasurements puts them: by kind into the
        // slots of the source position they were taken at, and into an equipment slot.
        var misure = new (OctaveMeasureDoc Doc, MeasureType Tipo)[]
        {
            (Spettro("L1"), MeasureType.Emitter), (Spettro("L2"), MeasureType.Receiver),
            (Spettro("B2"), MeasureType.ReceiverBGN), (Spettro("T2", false), MeasureType.Reverbation),
        };
        foreach (var (doc, tipo) in misure)
            parete.AddMeasure(doc, tipo, "P1");
        var wc = Spettro("WC1");
        // Slot 1 is the equipment slot that is read back further down.
        impianto.Misure[1].AddMeasure(wc);

        // The document lists the same instances that sit in the slots, so after loading, the slots
        // and the document have to share them.
        var project = new Project
        {
            Name = "Collaudo",
            Descrizione = "Verifica requisiti acustici passivi",
            DataCreazione = new DateTime(2026, 12, 1),
            Module = Modules.NsIsolation,
            Building = building,
            Config = new ProjectConfig { NormativaDiRiferimentoName = "DPCM 5/12/1997" },
            Reports = [new Report { Name = "Rapporto", Config = new ReportConfig { Cliente = "Condominio" } }],
            Documenti = [new Document { Name = "Sessione 1", SourcePositionRead = "P1", Misure = misure.Select(m => (MeasureDoc)m.Doc).Append(wc).ToList() }],
        };
        // The project is written and the session closed before LoadProjects reads the store back.
        var session = TimeSerie.OpenSession();
        TimeSerie.SaveProject(project, true, session);
        TimeSerie.SaveChanges(session);
        TimeSerie.CloseSession(session);

        var loaded = Assert.Single(TimeSerie.LoadProjects(Modules.NsIsolation));
        // Equal JSON means the whole graph came back, both as values and as runtime types.
        Assert.Equal(JsonConvert.SerializeObject(project, Json), JsonConvert.SerializeObject(loaded, Json));
        Assert.Equal(JsonConvert.SerializeObject(project.Documenti, Json), JsonConvert.SerializeObject(loaded.Documenti, Json));

        // The rooms, partition and positions come back as one graph, not as copies.
        var u = Assert.Single(loaded.Building.Apartments);
        // R2 and R1.Parent must be the loaded room and unit themselves, not equal copies.
        var p = u.Rooms[0].Partitions[0];
        Assert.Same(u.Rooms[1], p.R2);
        Assert.Same(u, p.R1.Parent);
        Assert.IsType<OctaveMeasureDoc>(loaded.Documenti[0].Misure[0]);
        // GetElementById returns the slot that holds measurement L2, not the measurement.
        var slot = Assert.IsType<MisurePosizione>(loaded.Building.GetElementById("L2"));
        Assert.Equal(MeasureType.Receiver, slot.MeasureType);
        Assert.Same(p, slot.Position.Partition);
        // The source, receiving, background and reverberation slots all hold a measurement here.
        Assert.True(p.IsComplete);
        var misuraImpianto = u.Rooms[0].Impianti[0].Misure[1].Misure.Single();
        Assert.Equal("WC1", misuraImpianto.Id);
        // The equipment measurement points back to the loaded document instance.
        Assert.Same(loaded.Documenti[0], misuraImpianto.Document);
    }

    /// <summary>
    /// DPCM 5/12/1997: residences (A) need R'w ≥ 50 dB and L'n,w ≤ 63 dB, hospitals (D) R'w ≥ 55 dB
    /// and L'n,w ≤ 58 dB.
    /// </summary>
    [Theory]
    [InlineData(IndexEnum.RPrime, 52, "A", PassFailEnum.Compliant)]
    [InlineData(IndexEnum.RPrime, 52, "D", PassFailEnum.NonCompliant)]
    [InlineData(IndexEnum.LPrimenT, 60, "A", PassFailEnum.Compliant)]
    [InlineData(IndexEnum.LPrimenT, 60, "D", PassFailEnum.NonCompliant)]
    [InlineData(IndexEnum.LPrimenT, 60, "E", null)]
    public void LimitiDellaClasseDannoIlGiudizio(IndexEnum indice, double valore, string classe, PassFailEnum? atteso)
    {
        // The Guid makes the reference unique inside the shared Configurator.Instance, so the
        // lookup below finds this standard and no earlier one.
        var riferimento = new StandardIndex
        {
            Reference = "DPCM 5/12/1997 " + Guid.NewGuid(),
            TerritorialClasses = [new() { Id = "A", Name = "Residenze" }, new() { Id = "D", Name = "Ospedali" }, new() { Id = "E", Name = "Scuole" }],
            Indexes =
            [
                new() { Code = "R'", Type = NoiseType.Airborne, Limits = [new("A", null) { Value = 50 }, new("D", null) { Value = 55 }] },
                new() { Code = "L'nT", Type = NoiseType.Impact, Limits = [new("A", null) { Value = 63 }, new("D", null) { Value = 58 }] },
            ]
        };
        // The global settings are changed here; the standard is removed again at the end.
        Configurator.Instance.MainSettings2.RiferimentiNormativiInsulation.Add(riferimento);
        var unita = new Apartment { ClasseEdificio = riferimento.TerritorialClasses.First(c => c.Id == classe) };

        // As the unit review looks it up: the index of the reference standard, the limit of the
        // unit's building class.
        var limit = Configurator.Instance.GetRiferimentoNormativoInsulation(riferimento.Reference)?
            .Indexes?.FirstOrDefault(i => i.EqualsKey(indice))?
            .Limits.FirstOrDefault(l => l.ClassId == unita.ClasseEdificioId);
        // Class E has no limit, so the lookup gives null, SetCompliance gets null and Compliance
        // stays null. R' 52 passes a limit of 50 and fails 55, while L'nT 60 passes 63 and fails
        // 58: a higher value counts against L'nT and in favour of R'.
        var valori = new IndexValues { Id = indice, Value = valore };
        valori.SetCompliance(limit?.Value);

        Assert.Equal(atteso, valori.Compliance);
        Configurator.Instance.MainSettings2.RiferimentiNormativiInsulation.Remove(riferimento);
    }

    /// <summary>
    /// DPCM 5/12/1997: discontinuous services in residences need LASmax ≤ 35 dB(A). The
    /// equipment's correction decides which level is judged: as measured 38 fails, standardised
    /// (nT) 33 passes.
    /// </summary>
    [Theory]
    [InlineData("NOCORR", 38, PassFailEnum.NonCompliant)]
    [InlineData("STD", 33, PassFailEnum.Compliant)]
    public void LivelloDellImpiantoControIlLimite(string correzione, double atteso, PassFailEnum giudizio)
    {
        // The three levels are all different, so the asserted value shows which one the correction
        // picked: NOCORR gives LASmax 38 and STD gives LASmax_nT 33.
        var indici = new EquipmentIndexes { Correction = correzione, LASmax = 38, LASmax_nT = 33, LASmax_n = 36 };
        var limite = new IndexDescription(IndexEnum.RasMax) { Limits = [new("A", null) { Value = 35 }] };

        var livello = indici.GetLevelIndexes()[limite.Key.Value];
        var valori = new IndexValues { Id = IndexEnum.RasMax, Value = livello };
        // 38 against 35 fails and 33 passes.
        valori.SetCompliance(limite.Limits.FirstOrDefault(l => l.ClassId == "A")?.Value);

        Assert.Equal(atteso, livello);
        Assert.Equal(giudizio, valori.Compliance);
    }

    /// <summary>
    /// An instrument's reverberation attachment: a JSON header, a CSV title row, then one row per
    /// decay with its metadata columns first and one value per band.
    /// </summary>
    [Fact]
    public void DefinizioneRiverberoDaAllegato()
    {
        // With band-order 1, band-start 500 and band-number 3, the bands are 500, 1000 and 2000,
        // each double the one before. The CSV title row repeats the four metafields before the
        // band columns.
        var testo = "{\"band-number\":3,\"band-order\":1,\"band-start\":500,\"dynamics\":[\"T20\",\"edt\",\"x\"],"
            + "\"correlation\":true,\"linearity\":false,\"metafields\":[\"Time\",\"Type\",\"Tag\",\"Position\"]}\n"
            + "Time,Type,Tag,Position,500,1000,2000\n1000,INT_IMPULSE,a,P1,0.61,0.55,n/d\n2000,INT_SOURCE,,P2,0.7,,0.5\n";
        var allegato = new SoundSessionAttachment { Attachment = System.Text.Encoding.UTF8.GetBytes(testo) };

        // The first row's "n/d" and the second row's empty 1000 Hz cell are both expected to
        // become null.
        var (definizione, righe) = NsInstrReverberationDefinition.FromReverberationAttachment(allegato);

        Assert.True(definizione.octave);
        Assert.Equal([500d, 1000, 2000], definizione.bands);
        Assert.Equal(2000, definizione.last_band);
        Assert.Equal(2, definizione.Factor);
        Assert.Equal([SettoriDecadimento.T20, SettoriDecadimento.EDT, SettoriDecadimento.T10], definizione.Dinamiche);
        Assert.Equal(2, righe.Count);
        // The Type cell "INT_IMPULSE" is expected to parse as DecayType.Impulse.
        Assert.Equal((1000L, DecayType.Impulse, "a", "P1"), (righe[0].Time, righe[0].Type, righe[0].Tag, righe[0].MeasPos));
        Assert.Equal([0.61, 0.55, null], righe[0].Values);
        // an empty cell keeps its column: no tag, and no value at 1000 Hz
        Assert.Equal(("", "P2"), (righe[1].Tag, righe[1].MeasPos));
        Assert.Equal([0.7, null, 0.5], righe[1].Values);
    }
}
