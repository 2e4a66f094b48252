using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// An equipment row of the unit review: EquipmentReview.SetReferences gives the row only the limit
/// of its index (IndexReferences), and the selected index shows difference and verdict from it.
/// </summary>
public class EquipmentVerdictTests
{
    /// <summary>As the first commit's EquipmentReview.SetReferences fills the row.</summary>
    class RigaImpianto : BuildingReviewBase
    {
        public override string Type => "WC";

        public RigaImpianto(double lasmax, double limite)
        {
            IndexValues = new() { [IndexEnum.RasMax] = lasmax };
            Indexes.Add(new IndexDescription(IndexEnum.RasMax));
            IndexReferences.Add(IndexEnum.RasMax, limite);
            IndexSelected = Indexes.First(i => i.EqualsKey(IndexEnum.RasMax));
        }
    }

    [Fact]
    public void A_WC_at_36_dB_over_a_35_dB_limit_fails_by_1_dB()
    {
        var riga = new RigaImpianto(36, 35);
        Assert.Equal((35d, 1d, PassFailEnum.NonCompliant), (riga.IndexReference, riga.Difference, riga.Compliance));
    }
}
