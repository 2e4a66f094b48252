// Stands in for Telerik UI for WPF: the grid's columns, column groups, column widths and aggregate list.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public enum GridViewLengthUnitType
    {
        Auto,
        Pixel,
        SizeToCells,
        SizeToHeader,
        Star
    }

    public struct GridViewLength
    {
        public GridViewLength(double value) : this(value, GridViewLengthUnitType.Pixel) { }

        public GridViewLength(double value, GridViewLengthUnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public double Value { get; }
        public GridViewLengthUnitType UnitType { get; }
        public bool IsAbsolute => UnitType == GridViewLengthUnitType.Pixel;

        public static implicit operator GridViewLength(double value) => new GridViewLength(value);
    }

    public class AggregateFunctionCollection : ObservableCollection<AggregateFunction> { }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        /// <summary>The column with that UniqueName, or null.</summary>
        public GridViewColumn this[string uniqueName] => this.FirstOrDefault(c => c.UniqueName == uniqueName);
    }

    /// <summary>A named header over the columns whose ColumnGroupName names it; x:Name sets Name.</summary>
    [RuntimeNameProperty(nameof(Name))]
    public class GridViewColumnGroup
    {
        public string Name { get; set; }
        public object Header { get; set; }
        public ObservableCollection<GridViewColumnGroup> ChildGroups { get; } = new ObservableCollection<GridViewColumnGroup>();
    }

    /// <summary>
    /// A grid column: how its cells show an item (CellTemplate here), its header, width and footer.
    /// Changes to what is shown lay the grid out again.
    /// </summary>
    public class GridViewColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header),
            typeof(object), typeof(GridViewColumn), new PropertyMetadata(null, OnLayoutChanged));

        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(nameof(IsVisible),
            typeof(bool), typeof(GridViewColumn), new PropertyMetadata(true, OnLayoutChanged));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(nameof(IsSelected),
            typeof(bool), typeof(GridViewColumn), new PropertyMetadata(false, (d, e) => ((GridViewColumn)d).DataControl?.RefreshColumnCells((GridViewColumn)d)));

        private GridViewLength _width = new GridViewLength(0, GridViewLengthUnitType.Auto);
        private Brush _background;
        private DataTemplate _cellTemplate;
        private string _uniqueName;

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        public string UniqueName { get => _uniqueName ?? DefaultUniqueName; set => _uniqueName = value; }

        public GridViewLength Width
        {
            get => _width;
            set
            {
                if (DataControl != null && !DataControl.OnColumnWidthChanging(this, value)) return;
                _width = value;
                DataControl?.OnColumnWidthChanged(this, value);
            }
        }

        /// <summary>The laid-out width of the column, that of its header cell.</summary>
        public double ActualWidth => HeaderCell?.ActualWidth ?? (Width.IsAbsolute ? Width.Value : 0);

        public Brush Background { get => _background; set { _background = value; DataControl?.RefreshColumnCells(this); } }
        public DataTemplate CellTemplate { get => _cellTemplate; set { _cellTemplate = value; DataControl?.LayOutRows(); } }
        public Style CellStyle { get; set; }
        public StyleSelector CellStyleSelector { get; set; }
        public Style HeaderCellStyle { get; set; }
        public string ColumnGroupName { get; set; }
        public object Footer { get; set; }
        public TextAlignment FooterTextAlignment { get; set; }
        public TextAlignment HeaderTextAlignment { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public TextWrapping TextWrapping { get; set; }
        /// <summary>
        /// IsFilterable, IsSortable, IsResizable and TextWrapping are stored, but nothing here
        /// reads them. In Telerik they control the column's filtering, sorting, resizing and text
        /// wrapping.
        /// </summary>
        public bool IsFilterable { get; set; } = true;
        public bool IsReadOnly { get; set; }
        public bool IsSortable { get; set; } = true;
        public bool IsResizable { get; set; } = true;
        public int ToolTipShowDuration { get; set; }
        public AggregateFunctionCollection AggregateFunctions { get; } = new AggregateFunctionCollection();

        internal GridViewDataControl DataControl { get; set; }
        internal GridViewHeaderCell HeaderCell { get; set; }
        internal virtual string DefaultUniqueName => null;

        /// <summary>Fills a cell for the item: the cell template with the item as content.</summary>
        internal virtual void PrepareCell(GridViewCell cell, object item)
        {
            cell.ContentTemplate = CellTemplate;
            cell.Content = item;
        }

        /// <summary>The editor of a cell and the property holding its value; null when the column is not edited in place.</summary>
        internal virtual (FrameworkElement editor, DependencyProperty valueProperty)? CreateEditor(object item) => null;

        /// <summary>The value the column shows for the item, as exported.</summary>
        internal virtual object ValueFor(object item) => null;

        /// <summary>The footer text: Footer when set, else the aggregates over the items.</summary>
        internal object FooterContent(IEnumerable items)
            => Footer ?? (AggregateFunctions.Count == 0 ? null : string.Join(" ", AggregateFunctions.Select(f => f.EvaluateText(items))));

        private static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((GridViewColumn)d).DataControl?.LayOutRows();
    }

    /// <summary>A column bound to a value of the item through DataMemberBinding.</summary>
    public class GridViewBoundColumnBase : GridViewColumn
    {
        private BindingBase _dataMemberBinding;

        public BindingBase DataMemberBinding { get => _dataMemberBinding; set { _dataMemberBinding = value; DataControl?.LayOutRows(); } }
        public string DataFormatString { get; set; }
        public Type DataType { get; set; }

        internal override string DefaultUniqueName => (DataMemberBinding as Binding)?.Path?.Path;

        internal override void PrepareCell(GridViewCell cell, object item)
        {
            if (CellTemplate != null || DataMemberBinding == null)
            {
                base.PrepareCell(cell, item);
                return;
            }
            cell.ContentStringFormat = DataFormatString;
            cell.SetBinding(ContentControl.ContentProperty, DataMemberBinding);
        }

        internal override (FrameworkElement editor, DependencyProperty valueProperty)? CreateEditor(object item)
        {
            if (IsReadOnly || DataMemberBinding is not Binding shown) return null;
            var binding = new Binding
            {
                Path = shown.Path,
                Converter = shown.Converter,
                ConverterParameter = shown.ConverterParameter,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit
            };
            var (editor, property) = CreateEditorElement(item);
            editor.DataContext = item;
            editor.SetBinding(property, binding);
            return (editor, property);
        }

        internal virtual (FrameworkElement, DependencyProperty) CreateEditorElement(object item)
        {
            var value = ValueFor(item);
            // Only the five numeric types get a masked numeric input; every other type, bool and
            // DateTime included, gets a plain TextBox. Telerik's data column edits bool with a
            // check box and DateTime with a date-time picker.
            bool numeric = IsNumeric(DataType ?? value?.GetType());
            return numeric ? (new RadMaskedNumericInput(), RadMaskedNumericInput.ValueProperty) : (new TextBox(), TextBox.TextProperty);
        }

        internal override object ValueFor(object item)
        {
            if (DataMemberBinding == null) return null;
            var probe = new ContentControl { DataContext = item };
            probe.SetBinding(ContentControl.ContentProperty, DataMemberBinding);
            return probe.Content;
        }

        private static bool IsNumeric(Type type)
        {
            type = Nullable.GetUnderlyingType(type ?? typeof(object)) ?? type;
            return type == typeof(double) || type == typeof(float) || type == typeof(decimal) || type == typeof(int) || type == typeof(long);
        }
    }

    public class GridViewDataColumn : GridViewBoundColumnBase { }

    /// <summary>
    /// Shows the bound value; edits it by picking from ItemsSource (bindable, against the grid's DataContext) in a
    /// RadComboBox. The value is the picked item, or its SelectedValueMemberPath when that is set.
    /// </summary>
    public class GridViewComboBoxColumn : GridViewBoundColumnBase
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource),
            typeof(IEnumerable), typeof(GridViewComboBoxColumn));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMemberPath { get; set; }
        public string SelectedValueMemberPath { get; set; }

        /// <summary>
        /// Outside edit mode the cell shows the bound value as it is. Telerik's combo box column
        /// shows the DisplayMemberPath of the matching ItemsSource item instead.
        /// </summary>
        internal override (FrameworkElement, DependencyProperty) CreateEditorElement(object item)
            => (new RadComboBox { ItemsSource = ItemsSource, DisplayMemberPath = DisplayMemberPath, SelectedValuePath = SelectedValueMemberPath },
                SelectedValueMemberPath == null ? Selector.SelectedItemProperty : Selector.SelectedValueProperty);
    }

    /// <summary>Shows the bound value (an image source or its path) as an image.</summary>
    public class GridViewImageColumn : GridViewBoundColumnBase
    {
        public double ImageWidth { get; set; } = double.NaN;
        public double ImageHeight { get; set; } = double.NaN;

        internal override void PrepareCell(GridViewCell cell, object item)
        {
            var image = new Image { Width = ImageWidth, Height = ImageHeight };
            if (DataMemberBinding != null) image.SetBinding(Image.SourceProperty, DataMemberBinding);
            cell.Content = image;
        }

        internal override (FrameworkElement editor, DependencyProperty valueProperty)? CreateEditor(object item) => null;
    }

    /// <summary>Shows the value that Expression computes from the item.</summary>
    public class GridViewExpressionColumn : GridViewColumn
    {
        private LambdaExpression _expression;
        private Delegate _compiled;

        public LambdaExpression Expression
        {
            get => _expression;
            set
            {
                _expression = value;
                _compiled = value?.Compile();
                DataControl?.LayOutRows();
            }
        }

        internal override void PrepareCell(GridViewCell cell, object item)
        {
            if (CellTemplate != null) base.PrepareCell(cell, item);
            else cell.Content = ValueFor(item);
        }

        internal override object ValueFor(object item) => item == null ? null : _compiled?.DynamicInvoke(item);
    }

    /// <summary>A button that opens and closes the row's details.</summary>
    public class GridViewToggleRowDetailsColumn : GridViewColumn
    {
        internal override void PrepareCell(GridViewCell cell, object item)
        {
            var row = cell.ParentRow;
            var toggle = new ToggleButton { Content = "+", IsChecked = row.DetailsVisibility == Visibility.Visible };
            row.SetBinding(GridViewRow.DetailsVisibilityProperty, new Binding(nameof(ToggleButton.IsChecked))
            {
                Source = toggle,
                Mode = BindingMode.TwoWay,
                Converter = new BooleanToVisibilityConverter()
            });
            cell.Content = toggle;
        }
    }

    /// <summary>A check box that selects the row.</summary>
    public class GridViewSelectColumn : GridViewColumn
    {
        internal override void PrepareCell(GridViewCell cell, object item)
        {
            var check = new CheckBox();
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(RadRowItem.IsSelected))
            {
                Source = cell.ParentRow,
                Mode = BindingMode.TwoWay
            });
            cell.Content = check;
        }
    }
}
