using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// An equipment's level against its background as EquipmentIndexAnalisiVM computes it: the
/// background time history read per band (BuildingEquipment.GetFondo), then the engineering
/// LASmax of UNI EN ISO 16032 through Analisi.AnalisiEquipment.
/// </summary>
public class EquipmentIndexesTests
{
    [Fact]
    public void LASmax_corrected_for_the_background_measured_in_the_room()
    {
        var be = new BuildingEquipment(new Room { Volume = 50 });
        be.Misure[(int)MisuraTipoEnum.Fondo].AddMeasure(new OctaveMeasureDoc { Id = "fondo", bands = [500, 1000] });
        var fondo = be.GetFondo(new TimeHistory { Values = [[44, 40], [44, 40]] });
        Assert.Equal([44d, 44d], fondo[500]);

        Analisi.LoadModules();
        var engine = Analisi.AnalisiEquipment;
        engine.EngineeringMethod = true;
        engine.PonderazioneA = new Dictionary<double, double> { [500] = -3.2, [1000] = 0 };
        // 500 Hz: 50 dB over 44 dB (6 dB): 50 + 10·lg(1 − 10^−0.6) = 48.7, −3.2 → 45.5;
        // 1000 Hz: 10 dB over: 50 + 10·lg(1 − 10^−1) = 49.5; 10·lg(10^4.55 + 10^4.95) = 50.96 → 51 (1 dB steps).
        var L = new Dictionary<double, double[]> { [500] = [50, 50, 50], [1000] = [50, 50, 50] };
        Assert.Equal(51, engine.LASmax(L, fondo), 6);
    }
}
