using System.ComponentModel;
using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The building tree shows an equipment slot's measurements through Misure2: the tree menu's
/// removals (one measurement, or all of the slot) reach it at once, with the tree told.
/// </summary>
public class IsolationAuditTests
{
    [Fact]
    public void RimozioneDaUnoSlotDellImpiantoArrivaAllAlbero()
    {
        var stanza = new Room(true) { Name = "Bagno" };
        var impianto = new BuildingEquipment(stanza) { Name = "WC", Tipologia = PlantClass.WaterCloset };
        var slot = impianto.Misure[1];
        var a = new OctaveMeasureDoc { Id = "A", name = "A" };
        var b = new OctaveMeasureDoc { Id = "B", name = "B" };
        slot.AddMeasure(a);
        slot.AddMeasure(b);
        var albero = slot.Misure2;
        var avvisi = new List<string>();
        ((INotifyPropertyChanged)slot).PropertyChanged += (s, e) => avvisi.Add(e.PropertyName);

        slot.RemoveMisura(a);
        Assert.Equal(["B"], slot.Misure2.Select(m => m.Id));
        Assert.NotSame(albero, slot.Misure2);

        slot.RemoveAllMisure();
        Assert.Empty(slot.Misure2);
        Assert.Equal([nameof(MisureImpianto.Misure2), nameof(MisureImpianto.Misure2)], avvisi);
    }
}
