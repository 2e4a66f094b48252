using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// The analysis panes and the active analysis follow each other: the pane brought to front
    /// makes its partition or equipment (each analysis keeps its pane's Uid as Id), its unit review (by the unit id in the pane's Tag),
    /// its report preview (by the pane's Tag) or its measurement and plot the active one,
    /// and an analysis or unit review made active elsewhere (building tree, unit review) brings its pane to front.
    /// </summary>
    public partial class DocumentHostControl
    {
        private void DocumentHost_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is ViewModel.IsolationMainVM vm)
            {
                vm.PropertyChanged -= MainVM_PropertyChanged;
                vm.PropertyChanged += MainVM_PropertyChanged;
            }
        }

        private void MainVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not ViewModel.IsolationMainVM vm)
                return;
            var pane = e.PropertyName == nameof(vm.AnalisiAttiva) ? _tabElement.Items.OfType<RadPane>().FirstOrDefault(p => p.Uid == vm.AnalisiAttiva?.Id)
                : e.PropertyName == nameof(vm.ReviewAttiva) ? _tabElement.Items.OfType<RadPane>().FirstOrDefault(p => p.Tag?.ToString() == vm.ReviewAttiva?.Unit.Id && p.Content is UnitReviewControl)
                : null;
            if (pane != null)
                _tabElement.SelectedItem = pane;
        }

        private void TabElement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == _tabElement && _tabElement.SelectedItem is RadPane pane && DataContext is ViewModel.IsolationMainVM vm)
                vm.AttivaPane(pane.Uid, pane.Content switch
                {
                    // a measurement's panes name it by their content (the time-history pane's Tag is the measurement id alone)
                    ProcessingPlotControl ppc => ppc.MisuraView?.Misura,
                    ProcessingPlotSpectralControl ppsc => ppsc.Misura,
                    ProcessingPlotSpectralGlobalsControl ppgc => ppgc.Misura,
                    _ => pane.Tag,
                });
        }
    }
}
