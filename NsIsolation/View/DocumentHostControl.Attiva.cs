using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// The analysis panes and the active analysis follow each other: the pane brought to front
    /// makes its partition or equipment the active one (each analysis keeps its pane's Uid as Id),
    /// and an analysis made active elsewhere (building tree, unit review) brings its pane to front.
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
            if (e.PropertyName == nameof(ViewModel.IsolationMainVM.AnalisiAttiva) && sender is ViewModel.IsolationMainVM vm
                && _tabElement.Items.OfType<RadPane>().FirstOrDefault(p => p.Uid == vm.AnalisiAttiva?.Id) is { } pane)
                _tabElement.SelectedItem = pane;
        }

        private void TabElement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == _tabElement && _tabElement.SelectedItem is RadPane pane && DataContext is ViewModel.IsolationMainVM vm)
                vm.AttivaPane(pane.Uid);
        }
    }
}
