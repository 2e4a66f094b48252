// Stands in for Telerik UI for WPF: the event arguments of the grid in the GridView namespace.
using Telerik.Windows;

namespace Telerik.Windows.Controls.GridView
{
    public class RowLoadedEventArgs : RadRoutedEventArgs
    {
        public RowLoadedEventArgs(GridViewRowItem row) => Row = row;

        public GridViewRowItem Row { get; }
    }

    public class ColumnWidthChangingEventArgs : CancelRoutedEventArgs
    {
        public ColumnWidthChangingEventArgs(GridViewColumn column, GridViewLength newWidth)
        {
            Column = column;
            NewWidth = newWidth;
        }

        public GridViewColumn Column { get; }
        public GridViewLength NewWidth { get; }
    }

    public class ColumnWidthChangedEventArgs : RadRoutedEventArgs
    {
        public ColumnWidthChangedEventArgs(GridViewColumn column, GridViewLength newWidth)
        {
            Column = column;
            NewWidth = newWidth;
        }

        public GridViewColumn Column { get; }
        public GridViewLength NewWidth { get; }
    }

    public class GridViewAddingNewEventArgs : CancelRoutedEventArgs
    {
        /// <summary>The item to add; when left null the grid creates one of the items' type.</summary>
        public object NewObject { get; set; }
    }

    public class GridViewFilteringEventArgs : CancelRoutedEventArgs
    {
        public GridViewFilteringEventArgs(GridViewColumn column) => Column = column;

        public GridViewColumn Column { get; }
    }
}
