namespace MiriLia.NsUtility;

/// <summary>
/// How a service equipment is rated (DPCM 5/12/1997): the discontinuous services (baths, showers,
/// WCs, taps, drains, lifts, car-park doors) by their maximum level (LASmax), the others, working
/// continuously, by their equivalent level (LAeq).
/// </summary>
public enum EquipmentNoiseType
{
    CalpestioImpiantiInDotazioniServizio,
    ImpiantiAFunzionamentoContinuo,
}

public static class EquipmentNoiseTypeExtension
{
    public static EquipmentNoiseType ToEquipmentNoiseType(this PlantClass tipologia) => tipologia
        is PlantClass.Bathtub or PlantClass.EmptingBath or PlantClass.FillingBath or PlantClass.ShowerCabin
        or PlantClass.WaterCloset or PlantClass.WaterTap or PlantClass.Lift or PlantClass.RubbishChute or PlantClass.MotorDrivenCarParkDoor
        ? EquipmentNoiseType.CalpestioImpiantiInDotazioniServizio : EquipmentNoiseType.ImpiantiAFunzionamentoContinuo;
}
