/*
 * Tooltip user control whose code only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View;

public partial class RoomTooltipControl : UserControl
{
    public RoomTooltipControl()
    {
        InitializeComponent();
    }
}
