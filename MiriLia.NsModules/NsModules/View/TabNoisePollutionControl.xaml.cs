/*
 * Code-behind for the noise pollution tab that only builds its layout from the XAML.
 */
using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for TabNoisePollutionControl.xaml
    /// </summary>
    public partial class TabNoisePollutionControl : UserControl
    {
        public TabNoisePollutionControl()
        {
            InitializeComponent();
        }
    }
}
