/*
 * Code-behind for the signal settings control that only builds its layout from the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for SignalSettingsControl.xaml
    /// </summary>
    public partial class SignalSettingsControl : UserControl
    {
        public SignalSettingsControl()
        {
            InitializeComponent();
        }
    }
}
