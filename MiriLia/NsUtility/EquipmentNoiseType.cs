namespace MiriLia.NsUtility;

/// <summary>
/// How a service equipment is rated: the bathroom services (baths, showers, WCs, taps) by their
/// maximum level (LASmax), the others, working continuously, by their equivalent level (LAeq).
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
        or PlantClass.WaterCloset or PlantClass.WaterTap
        ? EquipmentNoiseType.CalpestioImpiantiInDotazioniServizio : EquipmentNoiseType.ImpiantiAFunzionamentoContinuo;
}
