using System.ComponentModel;

namespace MiriLia.NsUtility;

public enum SpectreType
{
    [Description("Octave")] Octave,
    [Description("Third octave")] Third_Octave,
    [Description("Ip")] Ip,
    [Description("ALk")] ALk,
}

/// <summary>Partition orientation: a partition between floors is horizontal, one on the same floor vertical.</summary>
public enum PartitionType
{
    Vertical,
    Horizontal,
    Inter = Vertical,
    Floor = Horizontal,
}

public enum NoiseType
{
    Airborne,
    Air = Airborne,
    Impact,
    IMPACT_NOISE = Impact,
    Facade,
    Building,
    TransmissionDirect,
    TransmissionGround,
    AbsoluteContinuousNoiseLevel,
    AssoluteImpactNoiseLevel,
    // The Indexes pane's name for the impact indexes, whose unfavourable deviations lie above the reference.
    Hindex = Impact,
}

public enum PlantClass
{
    [Description("Auxiliary equipment")] AuxiliaryEquipment,
    [Description("Bathtub")] Bathtub,
    [Description("Cooling equipment")] CoolingEquipment,
    [Description("Empting bath")] EmptingBath,
    [Description("Filling bath")] FillingBath,
    [Description("Heating equipment")] HeatingEquipment,
    [Description("Lift")] Lift,
    [Description("Mechanical ventilation")] MechanicalVentilation,
    [Description("Motor driven car park door")] MotorDrivenCarParkDoor,
    [Description("Others")] Others,
    [Description("Rubbish chute")] RubbishChute,
    [Description("Shower cabin")] ShowerCabin,
    [Description("Water closet")] WaterCloset,
    [Description("Water tap")] WaterTap,
}

public enum TimeUnit
{
    Ms,
}

public static class EnumExtension
{
    /// <summary>The text of the member's Description attribute, or its name when it has none.</summary>
    public static string ToDescription(this Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
        return attribute?.Description ?? value.ToString();
    }
}
