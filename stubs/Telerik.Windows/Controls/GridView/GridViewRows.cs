// Stands in for Telerik UI for WPF: the grid's rows (data, header, footer) and cells, with in-place editing.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>A row of cells laid out in shared-size columns, so the columns line up down the grid.</summary>
    public class GridViewRowItem : RadRowItem
    {
        public IList<GridViewCellBase> Cells { get; private set; } = new List<GridViewCellBase>();

        internal Grid LayOutCells(IList<GridViewCellBase> cells)
        {
            foreach (var old in Cells.OfType<GridViewHeaderCell>())
                old.Content = null;
            Cells = cells;
            var panel = new Grid();
            for (int i = 0; i < cells.Count; i++)
            {
                panel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "C" + i });
                Grid.SetColumn(cells[i], i);
                panel.Children.Add(cells[i]);
            }
            return panel;
        }

        internal void ShowCells(IList<GridViewCellBase> cells) => Content = LayOutCells(cells);
    }

    public class GridViewHeaderRow : GridViewRowItem { }

    public class GridViewFooterRow : GridViewRowItem { }

    /// <summary>The row of one item: its cells, and below them the row details when DetailsVisibility is Visible.</summary>
    public class GridViewRow : GridViewRowItem
    {
        public static readonly DependencyProperty DetailsVisibilityProperty = DependencyProperty.Register(nameof(DetailsVisibility),
            typeof(Visibility), typeof(GridViewRow), new FrameworkPropertyMetadata(Visibility.Collapsed,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((GridViewRow)d).ShowDetails()));

        private readonly Border _details = new Border { Visibility = Visibility.Collapsed };

        public Visibility DetailsVisibility
        {
            get => (Visibility)GetValue(DetailsVisibilityProperty);
            set => SetValue(DetailsVisibilityProperty, value);
        }

        public GridViewDataControl GridViewDataControl { get; private set; }

        internal void Build(GridViewDataControl grid, object item)
        {
            GridViewDataControl = grid;
            Item = item;
            DataContext = item;
            var cells = grid.VisibleColumns.Select(c => (GridViewCellBase)new GridViewCell(c, this)).ToList();
            var panel = LayOutCells(cells);
            foreach (GridViewCell cell in cells)
                cell.Show(item);
            _details.Child = null;
            var rowPanel = new StackPanel();
            rowPanel.Children.Add(panel);
            rowPanel.Children.Add(_details);
            var background = new Border { Child = rowPanel };
            background.SetBinding(Border.BackgroundProperty, new Binding(nameof(Background)) { Source = this });
            Content = background;
            if (DetailsVisibility == Visibility.Visible) ShowDetails();
        }

        private void ShowDetails()
        {
            // Without a RowDetailsTemplate, the HierarchyChildTemplate is shown in the same
            // details area under the row. Telerik shows hierarchy children in their own expandable
            // area instead.
            var template = GridViewDataControl?.RowDetailsTemplate ?? GridViewDataControl?.HierarchyChildTemplate;
            if (DetailsVisibility == Visibility.Visible && _details.Child == null && template != null)
                _details.Child = template.LoadContent() as UIElement;
            _details.Visibility = DetailsVisibility;
            GridViewDataControl?.OnRowDetailsVisibilityChanged(new GridViewRowDetailsEventArgs(this, _details.Child as FrameworkElement, DetailsVisibility));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            GridViewDataControl?.SelectByUser(Item, (Keyboard.Modifiers & ModifierKeys.Control) != 0);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Double-clicking a row toggles the hierarchy area in this stub. Telerik opens
            // hierarchy children from the row's expander instead.
            if (GridViewDataControl?.HierarchyChildTemplate != null && GridViewDataControl.RowDetailsTemplate == null)
                DetailsVisibility = DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    /// <summary>A cell of one column; its width and background follow the column.</summary>
    public class GridViewCellBase : ContentControl
    {
        public GridViewColumn Column { get; internal set; }

        internal void FollowColumn()
        {
            // Only Pixel widths are applied. Star, Auto, SizeToCells and SizeToHeader all fall
            // back to NaN, so cells size to content. Star columns therefore do not share the
            // remaining width as they do in Telerik.
            Width = Column.Width.IsAbsolute ? Column.Width.Value : double.NaN;
            var background = Column.Background ?? (Column.IsSelected ? SystemColors.HighlightBrush : null);
            if (background != null) Background = background;
            else ClearValue(BackgroundProperty);
        }

        internal static HorizontalAlignment AlignmentOf(TextAlignment alignment) => alignment switch
        {
            TextAlignment.Center => HorizontalAlignment.Center,
            TextAlignment.Right => HorizontalAlignment.Right,
            _ => HorizontalAlignment.Left
        };
    }

    public class GridViewHeaderCell : GridViewCellBase
    {
        internal GridViewHeaderCell(GridViewColumn column)
        {
            Column = column;
            column.HeaderCell = this;
            Content = column.Header;
            HorizontalContentAlignment = AlignmentOf(column.HeaderTextAlignment);
            if (column.HeaderCellStyle != null) Style = column.HeaderCellStyle;
            FollowColumn();
        }
    }

    public class GridViewFooterCell : GridViewCellBase
    {
        internal GridViewFooterCell(GridViewColumn column, object content)
        {
            Column = column;
            Content = content;
            HorizontalContentAlignment = AlignmentOf(column.FooterTextAlignment);
            FollowColumn();
        }
    }

    /// <summary>
    /// A data cell. BeginEdit swaps in the column's editor; Enter or leaving it (focus in its drop-down stays in it) validates (CellValidating)
    /// and writes back a changed value (a picked item, not the empty pick of a value the list lacks), Escape gives up the edit.
    /// </summary>
    public class GridViewCell : GridViewCellBase
    {
        private FrameworkElement _editor;
        private DependencyProperty _editorValue;
        private object _startValue;

        internal GridViewCell(GridViewColumn column, GridViewRow row)
        {
            Column = column;
            ParentRow = row;
        }

        public GridViewRow ParentRow { get; }

        public bool IsInEditMode => _editor != null;

        internal void Show(object item)
        {
            BindingOperations.ClearBinding(this, ContentProperty);
            ContentTemplate = null;
            ContentStringFormat = null;
            Column.PrepareCell(this, item);
            HorizontalContentAlignment = AlignmentOf(Column.TextAlignment);
            var style = Column.CellStyleSelector?.SelectStyle(item, this) ?? Column.CellStyle;
            if (style != null) Style = style;
            FollowColumn();
        }

        public bool BeginEdit()
        {
            var grid = ParentRow.GridViewDataControl;
            if (IsInEditMode || grid == null || grid.IsReadOnly) return false;
            var beginning = new GridViewBeginningEditRoutedEventArgs(this);
            grid.OnBeginningEdit(beginning);
            if (beginning.Cancel || Column.CreateEditor(ParentRow.Item) is not { } created) return false;
            var (editor, valueProperty) = created;

            _editor = editor;
            _editorValue = valueProperty;
            _startValue = editor.GetValue(valueProperty);
            BindingOperations.ClearBinding(this, ContentProperty);
            ContentTemplate = null;
            ContentStringFormat = null;
            Content = editor;
            grid.CurrentColumn = Column;
            grid.OnPreparingCellForEdit(new GridViewPreparingCellForEditEventArgs(Column, editor, ParentRow));
            editor.PreviewKeyDown += OnEditorKeyDown;
            editor.LostKeyboardFocus += (s, e) => { if (!editor.IsKeyboardFocusWithin) CommitEdit(); };
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() => editor.Focus()));
            return true;
        }

        private void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CommitEdit();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Escape drops the edit without raising CellEditEnded or RowEditEnded. Telerik
                // raises CellEditEnded for a cancel too, with a Cancel edit action.
                EndEdit();
                e.Handled = true;
            }
        }

        private void CommitEdit()
        {
            var grid = ParentRow.GridViewDataControl;
            if (!IsInEditMode || grid == null) return;
            var editor = _editor;
            var validating = new GridViewCellValidatingEventArgs(this, editor.GetValue(_editorValue));
            grid.OnCellValidating(validating);
            if (!validating.IsValid)
            {
                ToolTip = validating.ErrorMessage;
                return;
            }
            ClearValue(ToolTipProperty);
            if (!Equals(editor.GetValue(_editorValue), _startValue))
                editor.GetBindingExpression(_editorValue)?.UpdateSource();
            EndEdit();
            grid.OnCellEditEnded(new GridViewCellEditEndedEventArgs(this, editor));
            // Each committed cell at once raises RowValidated and RowEditEnded. In Telerik the row
            // edit stays open until the row itself is committed.
            grid.OnRowValidated(new GridViewRowValidatedEventArgs(ParentRow));
            grid.OnRowEditEnded(new GridViewRowEditEndedEventArgs(ParentRow));
        }

        private void EndEdit()
        {
            _editor = null;
            Show(ParentRow.Item);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (ParentRow.GridViewDataControl is { } grid)
                grid.CurrentColumn = Column;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Only a double-click begins an edit here. Telerik can also start one from F2 or
            // typing, as its EditTriggers allow.
            BeginEdit();
        }
    }
}
