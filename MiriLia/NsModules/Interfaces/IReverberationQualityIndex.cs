/*
 * Declares the checks that turn decay measurements into ReverberationQualityIndexResult values,
 * each giving its number, whether it passes and which indicator it is.
 */
namespace MiriLia.NsModules.Interfaces
{
    public interface IReverberationQualityIndex
    {
        ReverberationQualityIndexResult BT(double band, bool isThird, double T60);
        ReverberationQualityIndexResult BKMax(double max, double fondo);
        ReverberationQualityIndexResult BKT20(double t20, double fondo);
        ReverberationQualityIndexResult Co(double co);
        ReverberationQualityIndexResult Cu(double T20, double T30);
        ReverberationQualityIndexResult NL(double co);
    }
}
