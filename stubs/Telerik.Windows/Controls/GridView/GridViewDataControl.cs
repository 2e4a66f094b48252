// Stands in for Telerik UI for WPF: the grid itself - columns, header and footer rows, rows, editing, export to HTML and .xlsx.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// Shows its items as rows of cells, one per visible column, under a header row and over an optional
    /// footer row of aggregates. Columns are logical children, so they inherit the grid's DataContext.
    /// </summary>
    public class GridViewDataControl : DataControl
    {
        private bool _showColumnFooters;
        private bool _inWidthEvent;

        public GridViewDataControl()
        {
            Columns.CollectionChanged += OnColumnsChanged;
            Grid.SetIsSharedSizeScope(this, true);
            Template = CreateTemplate();
            Loaded += (s, e) => LayOutRows();
        }

        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();
        public ObservableCollection<GridViewColumnGroup> ColumnGroups { get; } = new ObservableCollection<GridViewColumnGroup>();
        public GridViewHeaderRow HeaderRow { get; } = new GridViewHeaderRow { Name = "PART_HeaderRow" };
        public GridViewFooterRow FooterRow { get; } = new GridViewFooterRow { Name = "PART_FooterRow", Visibility = Visibility.Collapsed };

        public bool AutoGenerateColumns { get; set; } = true;
        /// <summary>No cell of the grid can be edited.</summary>
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// Nothing in this stub reads ShowGroupPanel, so no group panel appears. Telerik shows a
        /// panel above the grid when it is true, and column headers can be dragged there to group
        /// the rows.
        /// </summary>
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowColumnFooters { get => _showColumnFooters; set { _showColumnFooters = value; LayOutRows(); } }
        public DataTemplate HierarchyChildTemplate { get; set; }
        public DataTemplate RowDetailsTemplate { get; set; }
        public Style RowStyle { get => ItemContainerStyle; set => ItemContainerStyle = value; }
        public GridViewColumn CurrentColumn { get; set; }

        public GridViewCellInfo CurrentCellInfo
        {
            get => new GridViewCellInfo(CurrentItem, CurrentColumn);
            set
            {
                CurrentItem = value?.Item;
                CurrentColumn = value?.Column;
            }
        }

        public event EventHandler<RowLoadedEventArgs> RowLoaded;
        public event EventHandler<EventArgs> DataLoaded;
        public event EventHandler<GridViewAddingNewEventArgs> AddingNewDataItem;
        public event EventHandler<GridViewBeginningEditRoutedEventArgs> BeginningEdit;
        public event EventHandler<GridViewPreparingCellForEditEventArgs> PreparingCellForEdit;
        public event EventHandler<GridViewCellValidatingEventArgs> CellValidating;
        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded;
        public event EventHandler<GridViewRowValidatedEventArgs> RowValidated;
        public event EventHandler<GridViewRowEditEndedEventArgs> RowEditEnded;
        public event EventHandler<GridViewRowDetailsEventArgs> RowDetailsVisibilityChanged;
        public event EventHandler<ColumnWidthChangingEventArgs> ColumnWidthChanging;
        public event EventHandler<ColumnWidthChangedEventArgs> ColumnWidthChanged;
        public event EventHandler<GridViewElementExportedEventArgs> ElementExported;

        /// <summary>Raised before a column filter is applied; the stand-in offers no filter editor, so none is.</summary>
        public event EventHandler<GridViewFilteringEventArgs> Filtering;

        internal IEnumerable<GridViewColumn> VisibleColumns => Columns.Where(c => c.IsVisible);

        public GridViewRow GetRowForItem(object item) => item == null ? null : ItemContainerGenerator.ContainerFromItem(item) as GridViewRow;

        public void ScrollIntoView(object item)
        {
            if (GetRowForItem(item) == null) UpdateLayout();
            GetRowForItem(item)?.BringIntoView();
        }

        /// <summary>Scrolls to the item, then, once the layout is done, hands its row to the callback.</summary>
        public void ScrollIntoViewAsync(object item, Action<FrameworkElement> scrollFinishedCallback)
        {
            ScrollIntoView(item);
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => scrollFinishedCallback?.Invoke(GetRowForItem(item))));
        }

        /// <summary>Reads the items again and lays all rows out anew.</summary>
        public void Rebind()
        {
            Items.Refresh();
            LayOutRows();
            DataLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Puts the current cell (CurrentItem, CurrentColumn) in edit mode.</summary>
        public bool BeginEdit()
        {
            var cells = GetRowForItem(CurrentItem)?.Cells.OfType<GridViewCell>().ToList();
            var cell = cells?.FirstOrDefault(c => c.Column == CurrentColumn) ?? cells?.FirstOrDefault();
            return cell?.BeginEdit() ?? false;
        }

        /// <summary>Writes the grid (headers, one row per item, footers) as an HTML table; ElementExported lets handlers add to it.</summary>
        public void Export(Stream stream, GridViewExportOptions options)
        {
            // This stub always writes an HTML table and reads only ShowColumnHeaders and
            // ShowColumnFooters from the options. Telerik also writes CSV, plain text or ExcelML
            // as options.Format asks.
            using var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, leaveOpen: true);
            var columns = VisibleColumns.ToList();
            writer.Write("<table>");
            if (options.ShowColumnHeaders)
            {
                writer.Write("<tr>" + string.Concat(columns.Select(c => HtmlCell("th", TextOf(c.Header)))) + "</tr>");
                ElementExported?.Invoke(this, new GridViewElementExportedEventArgs(ExportElement.HeaderRow, null, writer));
            }
            foreach (var item in Items)
            {
                // Telerik also raises ElementExported for each header, data and footer cell. This
                // stub raises it only once per row and once for the table, each time after that
                // element's closing tag is written, so handlers can add text only after whole
                // rows.
                writer.Write("<tr>" + string.Concat(columns.Select(c => HtmlCell("td", Format(c, item)))) + "</tr>");
                ElementExported?.Invoke(this, new GridViewElementExportedEventArgs(ExportElement.Row, item, writer));
            }
            if (options.ShowColumnFooters)
            {
                writer.Write("<tr>" + string.Concat(columns.Select(c => HtmlCell("td", TextOf(c.FooterContent(Items))))) + "</tr>");
                ElementExported?.Invoke(this, new GridViewElementExportedEventArgs(ExportElement.FooterRow, null, writer));
            }
            writer.Write("</table>");
            ElementExported?.Invoke(this, new GridViewElementExportedEventArgs(ExportElement.Table, null, writer));
        }

        /// <summary>Writes the grid (headers, one row per item, footers) as the only sheet of an .xlsx workbook, each cell as text.</summary>
        public void ExportToXlsx(Stream stream, GridViewDocumentExportOptions options)
        {
            var columns = VisibleColumns.ToList();
            var rows = new List<IEnumerable<string>>();
            if (options.ShowColumnHeaders) rows.Add(columns.Select(c => TextOf(c.Header)));
            foreach (var item in Items) rows.Add(columns.Select(c => Format(c, item)));
            if (options.ShowColumnFooters) rows.Add(columns.Select(c => TextOf(c.FooterContent(Items))));
            static string Column(int j) => (j < 26 ? "" : Column(j / 26 - 1)) + (char)('A' + j % 26);
            var cells = string.Concat(rows.Select((row, r) => $"<row r=\"{r + 1}\">" + string.Concat(row.Select((text, j) =>
                $"<c r=\"{Column(j)}{r + 1}\" t=\"inlineStr\"><is><t>{WebUtility.HtmlEncode(text)}</t></is></c>")) + "</row>"));
            const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main", rels = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            using var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true);
            void Entry(string name, string xml)
            {
                using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
                writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
            }
            Entry("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
            Entry("_rels/.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rels}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
            Entry("xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"{rels}\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
            Entry("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rels}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
            Entry("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"{main}\"><sheetData>{cells}</sheetData></worksheet>");
        }

        public string ToHtml()
        {
            using var stream = new MemoryStream();
            Export(stream, new GridViewExportOptions { Format = ExportFormat.Html });
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>Builds the header and footer rows and every shown row again from the columns.</summary>
        internal void LayOutRows()
        {
            var columns = VisibleColumns.ToList();
            HeaderRow.ShowCells(columns.Select(c => (GridViewCellBase)new GridViewHeaderCell(c)).ToList());
            RowLoaded?.Invoke(this, new RowLoadedEventArgs(HeaderRow));
            LayOutFooter();
            foreach (var item in Items)
                if (GetRowForItem(item) is GridViewRow row)
                    row.Build(this, item);
        }

        private void LayOutFooter()
        {
            FooterRow.Visibility = ShowColumnFooters ? Visibility.Visible : Visibility.Collapsed;
            if (!ShowColumnFooters) return;
            FooterRow.ShowCells(VisibleColumns.Select(c => (GridViewCellBase)new GridViewFooterCell(c, c.FooterContent(Items))).ToList());
            RowLoaded?.Invoke(this, new RowLoadedEventArgs(FooterRow));
        }

        internal bool OnColumnWidthChanging(GridViewColumn column, GridViewLength newWidth)
        {
            if (_inWidthEvent) return true;
            var args = new ColumnWidthChangingEventArgs(column, newWidth);
            _inWidthEvent = true;
            try { ColumnWidthChanging?.Invoke(this, args); }
            finally { _inWidthEvent = false; }
            return !args.Cancel;
        }

        /// <summary>Gives the column's cells its current width and background again.</summary>
        internal void RefreshColumnCells(GridViewColumn column)
        {
            foreach (var cell in HeaderRow.Cells.Concat(FooterRow.Cells).Concat(Rows().SelectMany(r => r.Cells)).Where(c => c.Column == column))
                cell.FollowColumn();
        }

        internal void OnColumnWidthChanged(GridViewColumn column, GridViewLength newWidth)
        {
            RefreshColumnCells(column);
            if (_inWidthEvent) return;
            _inWidthEvent = true;
            try { ColumnWidthChanged?.Invoke(this, new ColumnWidthChangedEventArgs(column, newWidth)); }
            finally { _inWidthEvent = false; }
        }

        internal void OnBeginningEdit(GridViewBeginningEditRoutedEventArgs e) => BeginningEdit?.Invoke(this, e);
        internal void OnPreparingCellForEdit(GridViewPreparingCellForEditEventArgs e) => PreparingCellForEdit?.Invoke(this, e);
        internal void OnCellValidating(GridViewCellValidatingEventArgs e) => CellValidating?.Invoke(this, e);
        internal void OnCellEditEnded(GridViewCellEditEndedEventArgs e) => CellEditEnded?.Invoke(this, e);
        internal void OnRowValidated(GridViewRowValidatedEventArgs e) => RowValidated?.Invoke(this, e);
        internal void OnRowEditEnded(GridViewRowEditEndedEventArgs e) => RowEditEnded?.Invoke(this, e);
        internal void OnRowDetailsVisibilityChanged(GridViewRowDetailsEventArgs e) => RowDetailsVisibilityChanged?.Invoke(this, e);

        protected override DependencyObject GetContainerForItemOverride() => new GridViewRow();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is GridViewRow;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var row = (GridViewRow)element;
            row.Build(this, item);
            RowLoaded?.Invoke(this, new RowLoadedEventArgs(row));
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (AutoGenerateColumns && Columns.Count == 0 && newValue != null)
                foreach (var property in ItemType()?.GetProperties(BindingFlags.Public | BindingFlags.Instance) ?? Array.Empty<PropertyInfo>())
                    if (property.GetIndexParameters().Length == 0)
                        Columns.Add(new GridViewDataColumn
                        {
                            Header = property.Name,
                            DataMemberBinding = new Binding(property.Name),
                            DataType = property.PropertyType
                        });
            DataLoaded?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            LayOutFooter();
            if (e.Action == NotifyCollectionChangedAction.Reset)
                DataLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Insert starts a new row: AddingNewDataItem may supply the item or cancel; else one of the items' type is made.</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key != Key.Insert) return;
            e.Handled = true;
            var args = new GridViewAddingNewEventArgs();
            AddingNewDataItem?.Invoke(this, args);
            if (args.Cancel) return;
            var type = ItemType();
            var newItem = args.NewObject ?? (type?.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null);
            if (newItem == null || ItemsSource is not IList list || list.IsFixedSize || list.IsReadOnly) return;
            list.Add(newItem);
            CurrentItem = newItem;
            CurrentColumn = VisibleColumns.FirstOrDefault(c => !c.IsReadOnly);
            ScrollIntoViewAsync(newItem, row => BeginEdit());
        }

        private IEnumerable<GridViewRow> Rows() => Items.Cast<object>().Select(GetRowForItem).Where(r => r != null);

        private Type ItemType()
            => ItemsSource?.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                   ?.GetGenericArguments()[0]
               ?? ItemsSource?.Cast<object>().FirstOrDefault()?.GetType();

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var column in e.OldItems?.OfType<GridViewColumn>() ?? Enumerable.Empty<GridViewColumn>())
            {
                column.DataControl = null;
                RemoveLogicalChild(column);
            }
            foreach (var column in e.NewItems?.OfType<GridViewColumn>() ?? Enumerable.Empty<GridViewColumn>())
            {
                column.DataControl = this;
                AddLogicalChild(column);
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
                foreach (var column in LogicalTreeHelper.GetChildren(this).OfType<GridViewColumn>().Where(c => !Columns.Contains(c)).ToList())
                    RemoveLogicalChild(column);
            LayOutRows();
        }

        private static string Format(GridViewColumn column, object item)
        {
            object value = column.ValueFor(item);
            string format = (column as GridViewBoundColumnBase)?.DataFormatString;
            if (string.IsNullOrEmpty(format)) return TextOf(value);
            return string.Format(format.Contains('{') ? format : "{0:" + format + "}", value);
        }

        private static string TextOf(object value) => value is TextBlock text ? text.Text : value?.ToString();

        private static string HtmlCell(string tag, string text) => $"<{tag}>{WebUtility.HtmlEncode(text)}</{tag}>";

        private static ControlTemplate CreateTemplate()
        {
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(RowPresenter(nameof(HeaderRow), Dock.Top));
            dock.AppendChild(RowPresenter(nameof(FooterRow), Dock.Bottom));
            dock.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var scroll = new FrameworkElementFactory(typeof(ScrollViewer));
            scroll.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scroll.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scroll.AppendChild(dock);
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.AppendChild(scroll);
            return new ControlTemplate(typeof(GridViewDataControl)) { VisualTree = border };
        }

        private static FrameworkElementFactory RowPresenter(string rowProperty, Dock dock)
        {
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(DockPanel.DockProperty, dock);
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(rowProperty) { RelativeSource = RelativeSource.TemplatedParent });
            return presenter;
        }
    }
}
