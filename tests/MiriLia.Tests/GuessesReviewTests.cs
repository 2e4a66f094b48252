using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>Members written from thin callers, checked against what the callers expect.</summary>
[Collection("TimeSerie.DatabaseFolder")]
public class GuessesReviewTests
{
    [Fact]
    public void A_session_read_from_a_dl5_file_keeps_its_LAEQ_measure_as_an_equivalent_level()
    {
        // The instrument labels its single measure "LAEQ": the document's measure takes it as parameter.
        TimeSerie.DatabaseFolder = Path.Combine(Path.GetTempPath(), "MiriLiaTests", Guid.NewGuid().ToString());
        var dl5 = Assert.Single(new NoiseStudioConnection(null).LocalParsing("CloudData/ws-rumore/sess-001.dl5"));
        var document = TimeSerie.LoadDl5("progetto-1", dl5.name, dl5);

        Assert.True(document.Misure.Single(m => m.measureId == "LAEQ_A_1000").IsLeq);
    }
}
