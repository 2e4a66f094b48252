using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The indexes of a unit's partitions and equipment judged against the limits of the unit's
/// building class, as the report preview prepares them (Apartment.ClearIndexList, Apartment.InitIndexes).
/// </summary>
public class UnitReviewTests
{
    [Fact]
    public void Unit_indexes_against_the_limits_of_its_class()
    {
        var unit = new Apartment { ClasseEdificio = new ClasseTerritoriale { Id = "A" } };
        var room = new Room { Parent = unit };
        unit.Rooms.Add(room);
        var bp = new BuildingPartition { R1 = room };
        bp.Indexes.Bands = [250, 500, 1000];
        bp.Indexes.Parameters.ReferenceFrequency = 500;
        bp.Indexes.AddValue(IndexEnum.DnT, [44, 50, 56]);
        bp.Indexes.Values[IndexEnum.DnT].Value = 51;
        room.Partitions.Add(bp);
        var be = new BuildingEquipment(room);
        be.Indexes.LASmax = 36;
        room.Impianti.Add(be);
        var limiti = new NormativaBuilding
        {
            Indexes = [new IndexDescription(IndexEnum.DnT) { Limits = [new LimitForClass { ClassId = "A", Value = 55 }, new LimitForClass { ClassId = "B", Value = 50 }] },
                       new IndexDescription(IndexEnum.RasMax) { Limits = [new LimitForClass { ClassId = "A", Value = 35 }] }]
        };
        unit.ClearIndexList();
        unit.InitIndexes(new() { { IndexEnum.DnT, "DnT" } }, new() { { 250, 45 }, { 500, 52 } }, null, limiti);

        // DnT,w 51 < 55 of class A: not compliant; the reference curve moved by 51 − 52 at 500 Hz,
        // with no value at 1000 Hz where it has none.
        var dnt = bp.IndexesReview.Single();
        Assert.Equal((55d, PassFailEnum.NonCompliant), (dnt.Limit, dnt.Compliance));
        Assert.Equal([44d, 51d], dnt.ShiftedReference.Take(2).Select(v => v.Value));
        Assert.Null(dnt.ShiftedReference[2]);
        // LASmax 36 dB above the 35 dB limit: a level index fails when it exceeds its limit.
        var lasmax = be.IndexesReview.Single(i => i.Id == IndexEnum.RasMax);
        Assert.Equal(PassFailEnum.NonCompliant, lasmax.Compliance);
    }
}
