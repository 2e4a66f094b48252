using MiriLia.NsModules;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>NsIsolation's analysis jobs: the steps of their view models that run on the model of MiriLia.</summary>
public class IsolationAnalysisJobsTests
{
    /// <summary>
    /// IndexesVM lists the partition's positions after the aggregate one (CreateGlobalPosition) and, once the
    /// indexes are computed, selects it back by the id "#TTTTTT#" (CalcoloIndici), so the Indexes pane shows the
    /// partition's indexes; an aggregate of another id left the pane without a position and empty.
    /// </summary>
    [Fact]
    public void IndexesPaneSelectsTheAggregatePositionAfterComputing()
    {
        var parete = new BuildingPartition();
        parete.AddPosition("P1");
        parete.AddPosition("P2");
        var posizioni = new List<SourcePosition>(parete.Posizioni);
        posizioni.Insert(0, SourcePosition.CreateGlobalPosition("All positions"));

        var selezionata = posizioni.FirstOrDefault(p => p.Id == "#TTTTTT#");

        Assert.NotNull(selezionata);
        Assert.True(selezionata.IsTotal);
    }

    /// <summary>
    /// The report's per-band table of an impact index measured in octave bands (the octave measurement standard)
    /// shows the ISO 717-2 octave reference curve, shifted so that it reads the single number at 500 Hz less 5 dB, as
    /// the rating did; with the third-octave values ReportPartition passes it showed 62, 62, 60, 57, 48 dB.
    /// </summary>
    [Fact]
    public void OctaveImpactReportShowsTheOctaveReferenceCurve()
    {
        double[] ottave = [125, 250, 500, 1000, 2000];
        var normativa = new NormativaBuilding { FirstFrequency = 125, LastFrequency = 2000, Indexes = [new IndexDescription(IndexEnum.LPrimen)] };
        var solaio = new BuildingPartition { NoiseType = NoiseType.Impact, Area = 20, R1 = new Room { Volume = 50 }, Normativa = normativa };
        // L'n = L2 + 10·lg((0.16·50/0.5)/10) = L2 + 2.04 dB: 70.0, 68.0, 64.0, 57.0, 52.0; the octave curve 67, 67, 65, 62, 49
        // unshifted leaves 3.0 + 1.0 + 3.0 = 7.1 dB of unfavourable deviations (1 dB lower: 10.1 > 10), so L'n,w = 65 − 5 = 60.
        Analisi.LoadModules();
        InsulationIndexes.InitIndexes(Analisi.AnalisiIsolamento, solaio, [], [68, 66, 62, 55, 50], [15, 15, 15, 15, 15], [500, 500, 500, 500, 500], ottave,
            solaio.Ricevente, null, solaio, Configurator.Instance.AirborneReferences, Configurator.Instance.ImpactReferences, new IndexesParameters { T0Dvalue = 0.5, ReferenceFrequency = 500, SogliaDifferenza1 = 10, SogliaDifferenza2 = 6 });
        // ReportPartition: the reference curves in third-octave values.
        solaio.InitIndexList(null, Configurator.Instance.AirborneReferences.ToDictionary(p => p.Key, p => p.Value.Third),
            Configurator.Instance.ImpactReferences.ToDictionary(p => p.Key, p => p.Value.Third), null);

        var lnw = Assert.Single(solaio.IndexesReview);
        Assert.Equal(60, lnw.Value);
        Assert.Equal([67.0, 67, 65, 62, 49], lnw.Reference.Select(v => v.Value));
        Assert.Equal([67.0, 67, 65, 62, 49], lnw.ShiftedReference.Select(v => v.Value));
    }
}
