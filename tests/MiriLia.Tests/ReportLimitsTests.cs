using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.Tests;

/// <summary>NsIsolation's reports take the reference standard's limits as they are when the report is made.</summary>
public class ReportLimitsTests
{
    /// <summary>
    /// A reference standard asks R'w ≥ 50 dB in residences (A); the report tree takes its limits
    /// (IsolationReportVM.InitReports). The standards editor then raises the limit to 53 dB: the report
    /// made afterwards (IsolationReportPreviewVM.CompileDocument) judges R'w = 52 dB against 53, and the
    /// measurement standard UNI EN ISO 16283 that the settings save is left as it was.
    /// </summary>
    [Fact]
    public void ReportTakesTheCurrentLimitsAndLeavesTheMeasurementStandardAsSaved()
    {
        var configurator = new Configurator();
        string reference = "DPCM modificato " + Guid.NewGuid();
        var riferimento = new StandardIndex
        {
            Reference = reference,
            TerritorialClasses = [new() { Id = "A", Name = "Residenze" }],
            Indexes = [new() { Code = "R'", Type = NoiseType.Airborne, Limits = [new("A", null) { Value = 50 }] }],
        };
        configurator.MainSettings2.RiferimentiNormativiInsulation.Add(riferimento);
        string salvate = JsonConvert.SerializeObject(configurator.MainSettings2.NormativeBuilding);

        var unit = new Apartment { ClasseEdificio = riferimento.TerritorialClasses[0] };
        var room = new Room { Parent = unit };
        unit.Rooms.Add(room);
        var bp = new BuildingPartition { R1 = room };
        bp.Indexes.Bands = [250, 500, 1000];
        bp.Indexes.Parameters.ReferenceFrequency = 500;
        bp.Indexes.AddValue(IndexEnum.RPrime, [46, 52, 58]);
        bp.Indexes.Values[IndexEnum.RPrime].Value = 52;
        room.Partitions.Add(bp);

        // InitReports
        var albero = configurator.GetNormativaBuilding("UNI EN ISO 16283").InitLimits(configurator.GetRiferimentoNormativoInsulation(reference));
        Assert.Equal(50, albero.Indexes.Single(i => i.EqualsKey(IndexEnum.RPrime)).Limits.Single().Value);

        // the standards editor's OK
        riferimento.Indexes[0].Limits[0].Value = 53;

        // CompileDocument
        unit.ClearIndexList();
        unit.InitIndexes(new() { { IndexEnum.RPrime, "R'" } }, new() { { 500, 52 } }, null,
            configurator.GetNormativaBuilding("UNI EN ISO 16283").InitLimits(configurator.GetRiferimentoNormativoInsulation(reference)));

        var rw = bp.IndexesReview.Single();
        Assert.Equal((53d, PassFailEnum.NonCompliant), (rw.Limit, rw.Compliance));
        Assert.Equal(salvate, JsonConvert.SerializeObject(configurator.MainSettings2.NormativeBuilding));
    }
}
