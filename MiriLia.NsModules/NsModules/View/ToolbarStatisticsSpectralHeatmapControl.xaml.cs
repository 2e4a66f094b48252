/*
 * Code-behind for a spectral heatmap statistics toolbar. When the toolbar loads, it fills its
 * percentile-per-period combo box from the active statistics view of the main view model.
 */
using MiriLia.NsModules.ViewModel;
using System.Windows;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for ToolbarStatisticsSpectralHeatmapControl.xaml
    /// </summary>
    public partial class ToolbarStatisticsSpectralHeatmapControl : RadToolBar
    {
        #region "Costruttore"
        public ToolbarStatisticsSpectralHeatmapControl()
        {
            this.InitializeComponent();
        }
        #endregion

        private void ToolBarPercentiliPerPeriodo_Loaded(object sender, RoutedEventArgs e)
        {
            var mainVM = (this.DataContext as MainWindowViewModel);
            if(mainVM != null)
            {
                // The null-conditional chain yields null when the view or its list is missing, and
                // null > 0 is false. The combo therefore keeps its existing source unless the list
                // has at least one entry.
                if (mainVM.VistaStatAttiva?.PercentiliPerPeriodo?.Count > 0)
                {
                    this.ComboPercentiliPerPeriodo.ItemsSource = mainVM.VistaStatAttiva.PercentiliPerPeriodo;
                }
            }
        }
    }
}
