using MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond.FrequencyAnalysis;
using MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond.TimeAnalysis;
using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.F;
using MiriLia.NsModules.Model.GraphQLCodeGen.Types;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsUtility;
using NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// Measurements as stored and read back: the fields the analyses select on, the first
/// sample, a measurement removed from the project.
/// </summary>
[Collection("TimeSerie.DatabaseFolder")]
public class MeasurementDataTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "MiriLiaTests", Guid.NewGuid().ToString());
    private readonly string _oldFolder = TimeSerie.DatabaseFolder;
    private static readonly long Unix = 1714557600;

    public MeasurementDataTests() => TimeSerie.DatabaseFolder = _folder;

    public void Dispose()
    {
        TimeSerie.DatabaseFolder = _oldFolder;
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    /// <summary>
    /// A session of LAS, LAF and LAeq (10 s at 40 dB, then 2 s at 55 dB) and a third-octave LZeq
    /// spectrum, as the cloud or a .dl5 file gives it.
    /// </summary>
    private static Dl5 Sessione(int righeSpettro = 1) => new()
    {
        id = "sess-eq",
        name = "Impianto",
        timezone = "UTC",
        singleMeasures = new Singlemeasures
        {
            config = new[] { "LAS", "LAF", "LAEQ" }.Select(l => new SingleMeasureConfig { measureId = l + "_A_1000", label = l, pond = "A", period = 1000, unitOfMeasure = "dB" }).ToArray(),
            values = Enumerable.Range(0, 12).Select(i => new SingleMeasureValue
            {
                timestamp = Unix + i,
                data = new[] { "LAS", "LAF", "LAEQ" }.ToDictionary(l => l + "_A_1000", l => (double?)(i < 10 ? 40 : 55))
            }).ToArray()
        },
        thirdOctaveMeasures = new OctaveMeasures
        {
            config = [new OctaveMeasureConfig { measureId = "LEQ_Z_1000", label = "LEQ", pond = "Z", period = 1000, unitOfMeasure = "dB", bands = [100, 125, 160] }],
            values = Enumerable.Range(0, righeSpettro).Select(i => new OctaveMeasureValue
            {
                timestamp = Unix + i,
                data = new() { ["LEQ_Z_1000"] = [40 + i, 45, 42] }
            }).ToArray()
        }
    };

    /// <summary>
    /// The stored measures carry the session config's weighting and unit, their time integration
    /// and type, and for spectra their kind and band width: the equipment levels (NsLevelDocument)
    /// find LASp, LAFp and LAeq (55 dB at the loudest instant), the time history takes the INST
    /// levels, and the measurement list sees an averaged third-octave spectrum.
    /// </summary>
    [Fact]
    public void IlCaricamentoDaiCampiCheLeAnalisiSelezionano()
    {
        var stored = TimeSerie.LoadDl5("progetto-1", "Impianto", Sessione());
        Document document;
        using (var session = TimeSerie.OpenSession())
            document = session.Load<Document>(stored.Id);

        // As NsLevelDocument.GetParameter chooses: weighting, integration and, when given, type.
        foreach (var (pond, integration, type, atteso) in new[] { ("A", "SLOW", "", "LAS_A_1000"), ("A", "FAST", "", "LAF_A_1000"), ("A", "LIN", "INST", "LAEQ_A_1000") })
        {
            var m = document.Misure.FirstOrDefault(m => m.ponderation == pond && m.integration == integration && (string.IsNullOrEmpty(type) || m.type == type));
            Assert.Equal(atteso, m?.measureId);
            var th = TimeSerie.GetTimeHistoryByDocId4(m.Id, m.measureId, m.period, false);
            Assert.Equal(55, th.Values.Max(v => v[0]));
            Assert.Equal("dB", m.unitOfMeasure);
        }
        var spettro = Assert.Single(document.Misure.OfType<OctaveMeasureDoc>());
        Assert.True(spettro.Third);
        Assert.True(spettro.IsAverage);
        Assert.Equal("Z", spettro.ponderation);
    }

    /// <summary>
    /// Misura.LoadTimeHistory asks for [first sample, last sample]: every stored row comes back,
    /// also the one row of an averaged spectrum.
    /// </summary>
    [Theory]
    [InlineData(3)]
    [InlineData(1)]
    public void LaSerieRilettaTieneIlPrimoCampione(int righe)
    {
        var document = TimeSerie.LoadDl5("progetto-1", "Impianto", Sessione(righe));
        var spettro = document.Misure.OfType<OctaveMeasureDoc>().Single();
        var intervallo = new IntervalloDateTime(TimeSerie.FirstTimeStamp(spettro.Id, spettro.measureId, true), TimeSerie.LastTimeStamp(spettro.Id, spettro.measureId, true));

        var th = TimeSerie.GetTimeHistoryByDocId5(spettro.Id, spettro.measureId, [intervallo]);

        Assert.Equal(Enumerable.Range(0, righe).Select(i => 40.0 + i), th.Values.Select(v => v[0]));
    }

    /// <summary>
    /// A measurement removed from the project leaves every position and equipment slot that held
    /// it: after the project is stored and opened again, those slots are empty, not complete.
    /// </summary>
    [Fact]
    public void LaMisuraRimossaLasciaLePosizioniEGliImpianti()
    {
        var parete = PositionMeasurementsTests.Parete();
        var ricevente = parete.R1;
        var impianto = new BuildingEquipment(ricevente) { Name = "WC", Tipologia = PlantClass.WaterCloset };
        ricevente.Impianti.Add(impianto);
        var spettro = new OctaveMeasureDoc { Id = "doc-1/L2", measureId = "L2", Third = true, spectreType = "AVG", bands = [100, 125, 160] };
        parete.AddMeasure(spettro, MeasureType.Receiver, "P1");
        impianto.Misure[0].AddMeasure(spettro);
        var project = new Project
        {
            Name = "Collaudo",
            Module = Modules.NsIsolation,
            Building = new Building { Id = "B1", Apartments = [ricevente.Parent] },
            Documenti = [new Document { Id = "doc-1", Name = "Sessione 1", Misure = [spettro] }],
        };
        Salva(project);

        // As IsolationProject.RemoveMeasurements does on the open project: the section's measures
        // leave the building, the emptied document leaves the project, and the project is stored.
        var aperto = Assert.Single(TimeSerie.LoadProjects(Modules.NsIsolation));
        aperto.Building.RemoveMisura(aperto.Documenti[0].Misure[0]);
        aperto.Documenti.Clear();
        Salva(aperto);

        var riaperto = Assert.Single(TimeSerie.LoadProjects(Modules.NsIsolation));
        var stanza = riaperto.Building.Apartments[0].Rooms[0];
        Assert.Null(riaperto.Building.GetElementById("doc-1/L2"));
        Assert.False(stanza.Partitions[0].IsComplete);
        Assert.False(stanza.Impianti[0].IsComplete);
    }

    private static void Salva(Project project)
    {
        var session = TimeSerie.OpenSession();
        TimeSerie.SaveProject(project, true, session);
        TimeSerie.CloseSession(session);
    }
}

/// <summary>
/// The cloud download and the local files, against the local replacement: every value
/// of the span asked for, and the recording time of a .dl5 file.
/// </summary>
[Collection("TimeSerie.DatabaseFolder")]
public class CloudDataTests : IClassFixture<CloudServiceFixture>
{
    private readonly CloudServiceFixture _cloud;
    // 1714557600 s = 2024-05-01 10:00:00 UTC = 12:00:00 in Rome.
    private static readonly DateTime Noon = new DateTime(2024, 5, 1, 12, 0, 0);

    public CloudDataTests(CloudServiceFixture cloud) => _cloud = cloud;

    /// <summary>
    /// The session holds LAeq at 12:00:00, 12:00:01, 13:00:00 and 13:00:01: one hour from noon asks
    /// for the value at 13:00:00 too, and a span of one instant for the value at that instant.
    /// </summary>
    [Theory]
    [InlineData(3600, new[] { 55.2, 56.1, 61.4 })]
    [InlineData(0, new[] { 55.2 })]
    public void OgniValoreDelloIntervalloChiestoArriva(int secondi, double[] attesi)
    {
        var nsc = _cloud.Scarica(s => s.timeSingleMeasures[0], Noon, Noon.AddSeconds(secondi), out _);

        var valori = nsc.Misurazioni.Values.SingleOrDefault()?.singleMeasures?.values ?? [];
        Assert.Equal(attesi, valori.Select(v => v.data["LAEQ_A_1000"].Value));
    }

    /// <summary>A session read from a .dl5 file is recorded when its first value is (its time zone's time).</summary>
    [Fact]
    public void IlFileLocaleHaLOraDiRegistrazione()
    {
        var nsc = new NoiseStudioConnection(_cloud.NewUser());

        var dl5 = Assert.Single(nsc.LocalParsing("CloudData/ws-rumore/sess-001.dl5"));
        var document = TimeSerie.LoadDl5("progetto-1", dl5.name, dl5);

        Assert.Equal(Noon, document.RecordTime);
        Assert.Equal(Noon.AddHours(1).AddSeconds(1), dl5.maxTimestamp);
    }
}
