/*
 * Declares the calculations of an equipment analysis. There are eighteen maxima: six kinds (A or
 * C, each F, S or eq). Each kind comes in three forms: with L and fondo only, with T added (_nT),
 * or with T and V added (_n). Two averages take a single value instead of band dictionaries.
 * Implementers also hold the two weighting tables and the EngineeringMethod flag.
 */
namespace MiriLia.NsModules.Interfaces
{
    public interface IAnalysisEquipment
    {
        bool EngineeringMethod { get; set; }
        /// <summary>
        /// Each weighting table maps a band, keyed by frequency, to one value.
        /// </summary>
        Dictionary<double, double> PonderazioneA { get; set; }
        Dictionary<double, double> PonderazioneC { get; set; }
        /// <summary>
        /// L and fondo share one layout: a band key mapping to a series of values.
        /// </summary>
        double LAFmax(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo);
        /// <summary>
        /// The _nT form adds T, one value per band key.
        /// </summary>
        double LAFmax_nT(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T);
        /// <summary>
        /// The _n form takes a single V besides T.
        /// </summary>
        double LAFmax_n(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T, double V);
        double LASmax(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo);
        double LASmax_nT(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T);
        double LASmax_n(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T, double V);
        double LAeqmax(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo);
        double LAeqmax_nT(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T);
        double LAeqmax_n(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T, double V);
        double LCFmax(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo);
        double LCFmax_nT(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T);
        double LCFmax_n(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T, double V);
        double LCSmax(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo);
        double LCSmax_nT(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T);
        double LCSmax_n(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T, double V);
        double LCeqmax(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo);
        double LCeqmax_nT(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T);
        double LCeqmax_n(Dictionary<double, double[]> L, Dictionary<double, double[]> fondo, Dictionary<double, double> T, double V);
        /// <summary>
        /// The normalized form adds V, as the _n maxima do.
        /// </summary>
        double StdAvgSpl(double v2, double T);
        double NormAvgSpl(double v2, double T, double V);
    }
}
