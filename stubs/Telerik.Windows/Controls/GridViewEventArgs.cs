// Stands in for Telerik UI for WPF: the grid's editing, row and export event arguments and options.
using System.IO;
using System.Windows;
using Telerik.Windows;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class GridViewCellInfo
    {
        public GridViewCellInfo(object item, GridViewColumn column)
        {
            Item = item;
            Column = column;
        }

        public object Item { get; }
        public GridViewColumn Column { get; }
    }

    public class GridViewBeginningEditRoutedEventArgs : CancelRoutedEventArgs
    {
        public GridViewBeginningEditRoutedEventArgs(GridViewCell cell) => Cell = cell;

        public GridViewCell Cell { get; }
        public GridViewRow Row => Cell.ParentRow;
    }

    public class GridViewPreparingCellForEditEventArgs : RadRoutedEventArgs
    {
        public GridViewPreparingCellForEditEventArgs(GridViewColumn column, FrameworkElement editingElement, GridViewRow row)
        {
            Column = column;
            EditingElement = editingElement;
            Row = row;
        }

        public GridViewColumn Column { get; }
        public FrameworkElement EditingElement { get; }
        public GridViewRow Row { get; }
    }

    public class GridViewCellValidatingEventArgs : CancelRoutedEventArgs
    {
        public GridViewCellValidatingEventArgs(GridViewCell cell, object newValue)
        {
            Cell = cell;
            NewValue = newValue;
        }

        public GridViewCell Cell { get; }
        public object NewValue { get; }
        public bool IsValid { get; set; } = true;
        public string ErrorMessage { get; set; }
    }

    public class GridViewCellEditEndedEventArgs : RadRoutedEventArgs
    {
        public GridViewCellEditEndedEventArgs(GridViewCell cell, FrameworkElement editingElement)
        {
            Cell = cell;
            EditingElement = editingElement;
        }

        public GridViewCell Cell { get; }
        public FrameworkElement EditingElement { get; }
    }

    public class GridViewRowValidatedEventArgs : RadRoutedEventArgs
    {
        public GridViewRowValidatedEventArgs(GridViewRow row) => Row = row;

        public GridViewRow Row { get; }
    }

    public class GridViewRowEditEndedEventArgs : RadRoutedEventArgs
    {
        public GridViewRowEditEndedEventArgs(GridViewRow row) => EditedItem = row.Item;

        public object EditedItem { get; }
    }

    public class GridViewRowDetailsEventArgs : RadRoutedEventArgs
    {
        public GridViewRowDetailsEventArgs(GridViewRow row, FrameworkElement detailsElement, Visibility visibility)
        {
            Row = row;
            DetailsElement = detailsElement;
            Visibility = visibility;
        }

        public GridViewRow Row { get; }
        public FrameworkElement DetailsElement { get; }
        public Visibility Visibility { get; }
    }

    public enum ExportFormat
    {
        /// <summary>
        /// Only Html is defined here. Telerik's ExportFormat also has Csv, ExcelML and Text.
        /// </summary>
        Html
    }

    /// <summary>
    /// Only table and row elements are listed. Telerik's ExportElement also has cell-level members
    /// such as HeaderCell, Cell and FooterCell.
    /// </summary>
    public enum ExportElement
    {
        Table,
        HeaderRow,
        Row,
        FooterRow
    }

    public class GridViewExportOptions
    {
        public ExportFormat Format { get; set; }
        public bool ShowColumnHeaders { get; set; } = true;
        public bool ShowColumnFooters { get; set; }
        public bool ShowGroupFooters { get; set; }
    }

    public class GridViewDocumentExportOptions
    {
        public bool ShowColumnHeaders { get; set; } = true;
        public bool ShowColumnFooters { get; set; }
    }

    public class GridViewElementExportedEventArgs : RadRoutedEventArgs
    {
        public GridViewElementExportedEventArgs(ExportElement element, object context, TextWriter writer)
        {
            Element = element;
            Context = context;
            Writer = writer;
        }

        public ExportElement Element { get; }
        public object Context { get; }
        public TextWriter Writer { get; }
    }
}
