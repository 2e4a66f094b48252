/*
 * Modal dialog for picking measurements. It builds a MeasurementsVM from the main view model and
 * an optional source position, and exposes it publicly so callers can read the chosen measurements
 * after ShowDialog returns.
 */
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for MeasurementsView.xaml
    /// </summary>
    public partial class MeasurementsView : OkCancelWindow
    {
        public MeasurementsVM ViewModel => DataContext as MeasurementsVM;

        public MeasurementsView(IsolationMainVM mainVM, SourcePosition pos = null)
        {
            InitializeComponent();
            DataContext = new MeasurementsVM(mainVM, pos);
        }
    }
}
