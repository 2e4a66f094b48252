namespace MiriLia.NsUtility;

/// <summary>
/// The role of a session downloaded onto a source position, as the building wizard names it:
/// the main measurement (Gsm), its background (Heel) and the contextual one (Site), which fill the
/// position's first three measurement slots.
/// </summary>
public static class SourcePositionType
{
    public const MeasureType Gsm = MeasureType.Main;
    public const MeasureType Heel = MeasureType.Background;
    public const MeasureType Site = MeasureType.Contextual;
}
