/*
 * The indicators a ReverberationQualityIndexResult can name in Index.
 */
namespace MiriLia.NsModules.Interfaces
{
    public enum ReverberationQualityIndexEnum
    {
        None,
        BT,
        BK,
        Co,
        Cu,
        SD,
        NL
    }
}
