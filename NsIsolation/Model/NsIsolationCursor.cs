/*
 * Keeps each plot's on-screen cursor in step with the cursor's X position. After the base class
 * stores the new X, the setter looks for a plot in the active partition of an IsolationMainVM. It
 * tries a levels plot whose type equals LevelType, then the reverberation decay plot for the three
 * reverberation types, then the indexes plot when the Indexes tab is open. It then moves that
 * plot's cursor, and on the Levels tab it also selects the cursor's band in the table.
 */
using System.Linq;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.View.ScottPlott;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Indexes;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsModules.ViewModel;
using MainVMPartBase = MiriLia.NsModules.ViewModel.MainVMPartBase;

namespace MiriLia.NsModules.NsIsolation.Model;

public class NsIsolationCursor : NsCursor
{
    public NsIsolationCursor(Db.CursorBase c, MainWindowViewModel mainVM) : base(c, mainVM, false)
    {
    }

    public LevelsPlotEnum LevelType { get; set; }

    public override double PositionXD
    {
        get => base.PositionXD;
        set
        {
            base.PositionXD = value;
            if (_mainVM is IsolationMainVM vm && vm.PartitionAttiva != null)
            {
                SpectralVMBase? plot = vm.PartitionAttiva.Levels.Plots.FirstOrDefault(p => p.LevelPlotType == LevelType);
                // One key, built from Id and LevelType, is used for every positioning call, so
                // each plot moves only this cursor's marker.
                var cursorkey = ScottPlotSpectralBase.GetCursorKey(Id, LevelType);
                if (plot == null)
                {
                    if (LevelType is LevelsPlotEnum.ReverberationGlobals or LevelsPlotEnum.ReverberationAverage
                        or LevelsPlotEnum.ReverberationDetail)
                    {
                        plot = vm.PartitionAttiva.Reverberation.DecayPlot;
                    }
                }

                if (plot == null && vm.PartitionAttiva.InternalTab == LevelsInternalTab.Indexes)
                {
                    plot = vm.PartitionAttiva.Indexes.Plot;
                    // Indexes and decay plots take log10 of X (1000 becomes 3), while the
                    // histogram below takes X unchanged.
                    if (plot is IndexesPlotVM { Plot: not null } ixAies)
                        ixAies.Plot.PosizonaCursore(cursorkey, double.Log10(PositionXD), true);
                }

                if (((MainVMPartBase?)plot)?.ScottPlott is ScottPlotSpectralHistogram histograph)
                    histograph.PosizonaCursore(cursorkey, PositionXD, true);
                else
                {
                    if (plot is ReverbDecayPlotVM cv)
                    {
                        IPlotterSpectralDecay? c = cv.Plot;
                        c?.PosizonaCursore(cursorkey, double.Log10(PositionXD), true);
                    }
                }


                if (vm.PartitionAttiva.InternalTab == LevelsInternalTab.Levels)
                {
                    // Band selection happens only when SelectedBand has a value.
                    if (SelectedBand.HasValue)
                        vm.PartitionAttiva.Levels.Table.SetBandSelected(SelectedBand.Value.Key);
                }
            }
        }
    }
}
