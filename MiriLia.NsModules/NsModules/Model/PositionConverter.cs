/*
 * Enumerates position conversion modes, with None as the default zero value.
 */
namespace MiriLia.NsModules.Model
{
    public enum PositionConverter
    {
        None = 0,
        FromLog10 = 1,
    }
}
