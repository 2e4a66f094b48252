/*
 * Code-behind for a sonogram filter configuration view; it only loads its XAML-defined layout.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.View;

/// <summary>
/// Logica di interazione per ConfSonogrammaFilterControl.xaml
/// </summary>
public partial class ConfSonogrammaFilterControl {
    #region Fields

    #endregion

    public ConfSonogrammaFilterControl() {
        InitializeComponent();
    }
}
