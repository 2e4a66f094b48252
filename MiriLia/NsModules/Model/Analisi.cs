/*
 * Holds one process-wide instance of each analysis engine behind its interface, in static
 * properties that only LoadModules assigns. Until LoadModules runs they are all null, so it must
 * be called before any engine or SingoloPercentile is used. Calling it again replaces every
 * instance.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;

namespace MiriLia.NsModules.Model
{
    /// <summary>
    /// The analysis engines the programs reach, created at start by LoadModules.
    /// </summary>
    public static class Analisi
    {
        public static IAnalysisInsulation AnalisiIsolamento { get; private set; }
        public static IAnalysisEquipment AnalisiEquipment { get; private set; }
        public static IReverberationQualityIndex ReverberationQualityIndex { get; private set; }
        public static IAnalysisTonals AnalisiTonali { get; private set; }
        public static IAnalysisSources AnalisiSorgenti { get; private set; }
        public static IStatisticsAnalysis AnalisiStatistiche { get; private set; }
        public static ILden AnalisiLden { get; private set; }

        /// <summary>Level LN of the sorted samples, for the class width of the cumulative probability pc.</summary>
        public static double SingoloPercentile(decimal classRange, AnalisiStatisticaResult pc, decimal livello, double[] valori) =>
            AnalisiStatistiche.SingoloPercentile(classRange, (double)livello, valori);

        /// <summary>
        /// Creates a fresh engine of each concrete type with no arguments. Since no engine is
        /// handed another, the order of these assignments does not matter.
        /// </summary>
        public static void LoadModules()
        {
            AnalisiIsolamento = new NsAnalysisInsulation();
            AnalisiEquipment = new AnalysisEquipment();
            ReverberationQualityIndex = new NsModules.ReverberationQualityIndex();
            AnalisiSorgenti = new NsAnalysisSources();
            AnalisiStatistiche = new NsStatisticsAnalysis();
            AnalisiLden = new NsLden();
            AnalisiTonali = new NsAnalysisTonals();
        }
    }
}
