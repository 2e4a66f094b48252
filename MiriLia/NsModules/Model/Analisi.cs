using MiriLia.NsModules.Interfaces;

namespace MiriLia.NsModules.Model
{
    /// <summary>
    /// The analysis engines the programs reach, created at start by LoadModules.
    /// </summary>
    public static class Analisi
    {
        public static IAnalysisEquipment AnalisiEquipment { get; private set; }
        public static IReverberationQualityIndex ReverberationQualityIndex { get; private set; }

        public static void LoadModules()
        {
            AnalisiEquipment = new AnalysisEquipment();
            ReverberationQualityIndex = new NsModules.ReverberationQualityIndex();
        }
    }
}
