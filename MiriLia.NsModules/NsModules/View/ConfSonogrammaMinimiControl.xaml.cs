/*
 * Code-behind for the sonogram minima view; it loads its XAML and exposes its DataContext as the
 * tonal-search configuration view model.
 */
using System.Windows.Media.Effects;

using MiriLia.NsAnalysisBase;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;

using Telerik.Windows.Controls;

namespace MiriLia.NsModules.View;

public partial class ConfSonogrammaMinimiControl {
    #region Fields
    #endregion

    #region Properties
    /// <summary>
    /// A direct cast, so reading this throws if the DataContext is set to any other type.
    /// </summary>
    private ConfRicercaTonaliVM ViewModel => (ConfRicercaTonaliVM)DataContext;

    #endregion

    #region Constructor
    public ConfSonogrammaMinimiControl() {
        InitializeComponent();
    }
    #endregion
}
