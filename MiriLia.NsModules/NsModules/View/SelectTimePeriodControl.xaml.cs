/*
 * Code-behind for the time-period selection control, which only builds its XAML layout; the
 * unit-of-measure combo box's Loaded handler takes no action, so any behaviour comes from the
 * markup and its bindings.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using MiriLia.NsModules.ViewModel;
using Telerik.Windows.Data;
using MiriLia.NsModules.ResourceDictionaries;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for SelectTimePeriodControl.xaml
    /// </summary>
    public partial class SelectTimePeriodControl : UserControl
    {
        public SelectTimePeriodControl()
        {
            InitializeComponent();
        }
        private void ComboUnitàDiMisura_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
