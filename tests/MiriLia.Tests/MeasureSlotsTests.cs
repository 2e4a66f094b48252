using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The values the first commit compares measurement types and equipment slots by: the
/// pickers test "untyped" as None and reverberation as Reverbation, and name an equipment slot by
/// its Id (0 broadband, 1 spectrum, 2 reverberation, 3 background).
/// </summary>
public class MeasureSlotsTests
{
    [Fact]
    public void A_downloaded_decay_and_an_untyped_measurement_carry_the_types_the_pickers_test()
    {
        Assert.Equal(MeasureType.Reverbation, NoiseStudioConnection.GetMeasureType(20, MeasureType.NULL));
        Assert.Equal(MeasureType.None, NoiseStudioConnection.GetMeasureType(1000, MeasureType.NULL));
    }

    [Fact]
    public void The_slots_the_picker_fills_by_Id_are_those_the_analysis_reads()
    {
        var be = new BuildingEquipment(new Room { Volume = 50 });
        // The picker offers reverberation documents for Id 2 and sessions (the background) for Id 3.
        be.Misure.Single(m => m.Id == 2).AddMeasure(new OctaveMeasureDoc { Id = "T", period = 20, bands = [500, 1000] });
        be.Misure.Single(m => m.Id == 3).AddMeasure(new OctaveMeasureDoc { Id = "B", period = 1000, bands = [1000, 2000] });

        Assert.Equal([1000d, 2000d], be.GetFondo(new TimeHistory { Values = [[40, 41]] }).Keys);
        Assert.Equal(["T"], new SourcePosition(be).Misure.Single(m => m.MeasureType == MeasureType.Reverbation).Misure.Select(m => m.Id));
    }
}
