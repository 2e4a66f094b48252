// Stands in for Telerik UI for WPF: the docking positions and states, the tool-window event arguments, the pane lookup.
using System.Windows;
using Telerik.Windows;

namespace Telerik.Windows.Controls.Docking
{
    public enum DockPosition
    {
        Center,
        Left,
        Top,
        Right,
        Bottom
    }

    public enum DockState
    {
        DockedLeft,
        DockedTop,
        DockedRight,
        DockedBottom,
        FloatingDockable,
        FloatingOnly
    }

    public class ElementCreatedEventArgs : RadRoutedEventArgs
    {
    }

    public static class DockingLogicalTreeHelper
    {
        /// <summary>The pane that holds the element: its logical parents first, since a pane's content is shown by its group.</summary>
        public static RadPane GetParentPane(DependencyObject element)
        {
            for (var parent = element; parent != null; parent = LogicalTreeHelper.GetParent(parent) ?? ParentOfTypeExtensions.GetParent(parent))
                if (parent is RadPane pane)
                    return pane;
            return null;
        }
    }
}
