/*
 * Builds the levels analysis for one building partition: four plot view models that share the
 * partition's band list, plus one table view model for the measured spectra. Axis settings go to
 * every plot that has a ScottPlott and to the table's column visibility. Refresh rebuilds the
 * table for a source position, raises its change event so the plots can redraw, and then runs the
 * table's refresh action. GetPlotTypeName maps a plot kind to its localized header text.
 */
using System.Windows;
using MiriLia.NsModules.Model;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Levels;

public class LevelsAnalisiVM : MainVMPartBase
{
    public LevelsAnalisiVM(IsolationMainVM mainVM, BuildingPartition bp)
        : base(mainVM)
    {
        var bands = bp.GetBands();
        // Keep this order: LevelsTableVM.ShowDetailMeasurement picks plots by index, with 0 as
        // Insieme, 1 Sorgente, 2 Ricevente and 3 Fondo.
        Plots = new List<LevelsPlotVM>()
        {
            new LevelsPlotVM(MainVM, LevelsPlotEnum.Insieme, bands),
            new LevelsPlotVM(MainVM, LevelsPlotEnum.Sorgente, bands),
            new LevelsPlotVM(MainVM, LevelsPlotEnum.Ricevente, bands),
            new LevelsPlotVM(MainVM, LevelsPlotEnum.Fondo, bands)
        };
        Table = new LevelsTableVM(mainVM, bp);
    }
    public List<LevelsPlotVM> Plots { get; set; }
    public virtual LevelsTableVM Table { get; set; }
    public static string GetPlotTypeName(LevelsPlotEnum type)
    {
        // Starts from the enum name, so None and any kind without a case below return that name
        // unchanged.
        string response = type.ToString();
        switch (type)
        {
            case LevelsPlotEnum.Insieme:
                response = ResourceDictionaries.Utility.LoadString("PlotVisioneDInsiemeHeader");
                break;
            case LevelsPlotEnum.Sorgente:
                response = ResourceDictionaries.Utility.LoadString("PlotSorgenteHeader");
                break;
            case LevelsPlotEnum.Ricevente:
                response = ResourceDictionaries.Utility.LoadString("PlotRiceventeHeader");
                break;
            case LevelsPlotEnum.Fondo:
                response = ResourceDictionaries.Utility.LoadString("PlotFondoHeader");
                break;
            case LevelsPlotEnum.ReverberationGlobals:
            case LevelsPlotEnum.ReverberationAverage:
            case LevelsPlotEnum.ReverberationDetail:
                response = ResourceDictionaries.Utility.LoadString("PlotReverberationHeader");
                break;
            case LevelsPlotEnum.None:
                break;
        }
        return response;
    }

    public void AxisChange(AxisSettingsLevels levelsSettings)
    {
        // A null settings object leaves the plots and the table as they are.
        if (levelsSettings != null)
        {
            foreach (var p in Plots)
            {
                var mainVMPart = (SpectralVMBase)p;
                // Plots whose ScottPlott is null are skipped by the null-conditional calls.
                mainVMPart.ScottPlott?.SetAxisX(levelsSettings.AscissaFrequenza);
                mainVMPart.ScottPlott?.SetAxisY(levelsSettings.AmpiezzadB);
            }
            Table.SetColumnsVisibility(levelsSettings.AscissaFrequenza);
        }

    }
    internal void Refresh(SourcePosition p)
    {
        // InitTable must fill TableAggregate before the event fires, because the plot handlers
        // read TableAggregate.Values; the event is delivered asynchronously on the dispatcher.
        Table.InitTable(p);
        Table.RaiseTableChangedEvent();
        Table.Refresh();
    }
}
