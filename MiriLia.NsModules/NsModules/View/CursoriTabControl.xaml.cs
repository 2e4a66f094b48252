/*
 * Code-behind for the cursors tab: it enables copy, move and scroll dragging from the cursor list
 * boxes, and keeps the selected Y position visible in its grid.
 */
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;

namespace MiriLia.NsModules.View;

/// <summary>
/// Logica di interazione per CursoriTabControl.xaml
/// </summary>
public partial class CursoriTabControl {
    #region Constructors
    public CursoriTabControl() {
        this.InitializeComponent();
    }

    #endregion

    #region Methods
    private void OnCursoriDragInitialize(object sender, DragInitializeEventArgs e) {
        e.AllowedEffects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll;
    }

    private void RadListBox_Loaded(object sender, RoutedEventArgs e) {
        // The drag handler is attached when each list box loads, so it works on whichever
        // RadListBox raised the event.
        DragDropManager.AddDragInitializeHandler((DependencyObject)sender, this.OnCursoriDragInitialize);
    }

    private void CursorTabControl_Loaded(object sender, RoutedEventArgs e) {

    }

    private void GridPositionsY_SelectionChanged(object sender, SelectionChangeEventArgs e) {
        // With nothing selected there is nothing to scroll to, so the grid is left where it is.
        if (sender is RadGridView gv && gv.SelectedItem != null) {
            gv.ScrollIntoViewAsync(gv.SelectedItem, fe => { });
        }
    }
    #endregion
}
