/*
 * Code-behind for a levels analysis view with four panes and a simplify toggle. Each pane's Loaded
 * handler passes a fixed plot index to SetPaneHeader, which binds that pane's header to a plot of
 * the active partition. The bindings are built in code because their paths include the active
 * partition id, read from the DataContext when the control loads.
 */
using MiriLia.NsModules.NsIsolation.ViewModel;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using HeaderedContentControl = Telerik.Windows.Controls.HeaderedContentControl;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for LevelsAnalisiControl.xaml
    /// </summary>
    public partial class LevelsAnalisiControl: UserControl, IPlotTabControl
    {
        /// <summary>
        /// Holds the active partition id; it is updated each time a pane header is set up and stays
        /// empty until then.
        /// </summary>
        public string PartitionId { get; set; } = string.Empty;

        public LevelsAnalisiControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the DataContext is an AnalisiNavigationItem with an active partition, this binds
        /// the header and turns on the cursors tab; otherwise it does nothing.
        /// </summary>
        private void SetPaneHeader(object sender, int index)
        {
            if (DataContext is AnalisiNavigationItem vm)
            {
                if (sender is RadPane pane)
                {
                    if (vm.MainVM.PartitionAttiva?.Partition != null)
                    {
                        PartitionId = vm.MainVM.PartitionAttiva.Partition.Id;
                        // The header is bound only while it is still null, so a repeated Loaded
                        // keeps a header that is already set.
                        if (pane.Header == null)
                        {
                            // The binding has no Source, so it resolves against the DataContext.
                            // For example, partition id P1 and index 2 give
                            // MainVM.Partitions[P1].Levels.Plots[2].Header.
                            var partItemsBinding = new Binding()
                            {
                                Path = new PropertyPath($"MainVM.Partitions[{PartitionId}].Levels.Plots[{index}].Header"),
                            };
                            pane.SetBinding(HeaderedContentControl.HeaderProperty, partItemsBinding);
                        }
                        vm.MainVM.ShowCursorsTab = true;
                    }
                }
            }
        }

        private void LevelsAnalisiControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        { 
        }

        private void ComboPosizioniRicevente_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Pane names map to plot indices row by row: 00 to 0, 01 to 1, 10 to 2 and 11 to 3.
        /// </summary>
        private void Pane_00_Loaded(object sender, RoutedEventArgs e)
        {
            SetPaneHeader(sender, 0);
        }

        private void Pane_11_Loaded(object sender, RoutedEventArgs e)
        {
            SetPaneHeader(sender, 3);
        }

        private void Pane_10_Loaded(object sender, RoutedEventArgs e)
        {
            SetPaneHeader(sender, 2);
        }

        private void Pane_01_Loaded(object sender, RoutedEventArgs e)
        {
            SetPaneHeader(sender, 1);
            if (DataContext is IsolationMainVM vm)
            {
                if (sender is RadPane pane)
                {
                    // The pane follows the hidden flag of the source position's first measure, and
                    // stays visible when the partition or position is null.
                    pane.IsHidden = vm.PartitionAttiva?.PosizioneSorgente?.Misure[0].IsHidden ?? false;
                }
            }
        }

        private void LevelsTableControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonSimplifyView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The key check ensures that the indexed binding path below refers to an existing
            // partition entry.
            if(DataContext is IsolationMainVM vm && vm.PartitionAttiva != null && vm.Partitions.ContainsKey(vm.PartitionAttiva.Partition.Id))
            {
                if(sender is RadToggleButton button)
                {
                    var IsSimplifyBinding = new Binding
                    {
                        Path = new PropertyPath("Partitions[" + vm.PartitionAttiva.Partition.Id + "].SimplifyView"),
                    };
                    button.SetBinding(RadToggleButton.IsCheckedProperty, IsSimplifyBinding);
                }
            }
        }
    }
}
