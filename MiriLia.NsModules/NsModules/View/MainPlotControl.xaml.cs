using System.Windows.Controls;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Holds the main plot of a measurement; the plotters built on it reach the main view model
    /// through it (none when the control has no DataContext).
    /// </summary>
    public partial class MainPlotControl : UserControl
    {
        public MainPlotControl()
        {
            InitializeComponent();
        }

        public MainWindowViewModel ViewModel => DataContext as MainWindowViewModel;
    }
}
