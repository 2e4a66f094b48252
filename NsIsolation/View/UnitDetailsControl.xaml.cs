using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View;

/// <summary>
/// Interaction logic for UnitDetailsControl.xaml
/// </summary>
public partial class UnitDetailsControl: UserControl
{
    /// <summary>
    /// Shows unit details as tiles. All content comes from the XAML.
    /// </summary>
    public UnitDetailsControl()
    {
        InitializeComponent();
    }
}
