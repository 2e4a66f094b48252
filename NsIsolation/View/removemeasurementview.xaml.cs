/*
 * Modal dialog for removing measurements. It creates a RemoveMeasurementVM from the main view
 * model and exposes it through ViewModel, so callers can read its state once the dialog closes.
 */
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for RemoveMeasurementView.xaml
    /// </summary>
    public partial class RemoveMeasurementView : OkCancelWindow
    {
        public RemoveMeasurementVM ViewModel => this.DataContext as RemoveMeasurementVM;

        public RemoveMeasurementView(MiriLia.NsModules.NsIsolation.ViewModel.IsolationMainVM mainVM)
        {
            InitializeComponent();
            DataContext = new RemoveMeasurementVM(mainVM);
        }
    }
}
