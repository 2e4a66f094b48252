/*
 * WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View;

public partial class GraphicalSettingsControl : UserControl
{
    public GraphicalSettingsControl()
    {
        InitializeComponent();
    }
}
