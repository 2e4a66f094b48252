namespace MiriLia.Plotter;

/// <summary>
/// The rectangle with floating-point bounds that EquipmentLevelsTimeHistoryControl names in its
/// `using FloatingPointRectangle = MiriLia.Plotter.FloatingPointRectangle;` alias; it uses no member of it.
/// </summary>
public class FloatingPointRectangle
{
}
