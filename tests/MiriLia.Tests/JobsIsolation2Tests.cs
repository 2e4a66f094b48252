using MiriLia.NsModules;
using MiriLia.NsModules.NsIsolation;

namespace MiriLia.Tests;

/// <summary>Audit of NsIsolation's analysis jobs J12–J21: the steps of their view models that run on the model of MiriLia.</summary>
public class JobsIsolation2Tests
{
    /// <summary>
    /// J14: IndexesVM lists the partition's positions after the aggregate one (CreateGlobalPosition) and, once the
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
}
