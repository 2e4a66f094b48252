/*
 * Creates the spectral-index plot the first time the plot element loads. It gathers a view model,
 * the main view model, a table, an index and a source position from one of two kinds of
 * DataContext. Only when all five are found does it build the ScottPlot wrapper, hand it to the
 * view model and ask the view model to initialise it.
 */
using System.Windows;
using MiriLia.NsModules.NsIsolation.View.ScottPlott;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Indexes;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.View;

/// <summary>
/// Lógica de interacción para IndexesPlotControl.xaml
/// </summary>
public partial class IndexesPlotControl
{
    /// <summary>
    /// Set once and never cleared here, so later Loaded events on the same control instance do not
    /// rebuild or re-initialise the plot.
    /// </summary>
    private ScottPlotSpectralIndex _plot;
    public IndexesPlotControl()
    {
        InitializeComponent();
    }

    private void PlotIndex_Loaded(object sender, RoutedEventArgs e)
    {
        IndexesPlotVM vm = null;
        IsolationMainVM mainVM = null;
        IndexesTableVM table = null;
        SourcePosition position = null;
        IndexElement index = null;
        // Navigation case: every input is taken from the active partition's Indexes, including the
        // current selection of index and position.
        if (DataContext is AnalisiNavigationItem ani && ani.MainVM?.PartitionAttiva != null)
        {
            mainVM = ani.MainVM;
            vm = ani.MainVM.PartitionAttiva.Indexes.Plot;
            table = ani.MainVM.PartitionAttiva.Indexes.Table;
            position = ani.MainVM.PartitionAttiva.Indexes.PosizioneSelected;
            index = ani.MainVM.PartitionAttiva.Indexes.IndiceSelected;
        }
        else if (DataContext is IndexesPlotVM plot && plot.MainVM is IsolationMainVM main)
        {
            mainVM = main;
            vm = plot;
            if (vm.Partition is BuildingPartition part)
            {
                // A new table view model is built for the plot's own partition. It is not the
                // shared Table on the partition's Indexes.
                table = new IndexesTableVM(mainVM, part);
                index = vm.Index;
                // With no position on the plot view model, a global position named from the
                // "AggregatePositionName" string resource is used.
                position = plot.Position ?? SourcePosition.CreateGlobalPosition(Utility.LoadString("AggregatePositionName"));
            }
        }
        
        // If any input is missing, nothing is created, and a later Loaded event can still try
        // again.
        if (vm != null && mainVM != null && table != null && index != null && position != null && _plot == null)
        {
            _plot = new ScottPlotSpectralIndex(PlotIndex, mainVM, vm);
            vm.Plot = _plot;
            vm.InitPlot(index, position, table);
        }
    }
}
