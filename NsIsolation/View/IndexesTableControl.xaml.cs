/*
 * Keeps a grid's columns in step with the frequency bands of the active partition's index table.
 * On DataContext change the grid's ItemsSource is bound to that table's TableBase, and InitColumns
 * is registered on the table's TableChanged handler list. InitColumns rebuilds the columns: a
 * fixed header column, then one numeric column per band. Loaded and Unloaded add and remove the
 * handler so it is only registered while the control is shown. Mouse moves record the row under
 * the pointer, and the tooltip shows that row's Tooltip text or is suppressed.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Indexes;
using MiriLia.NsUtility;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace MiriLia.NsModules.NsIsolation.View;

/// <summary>
/// Lógica de interacción para IndexesTableControl.xaml
/// </summary>
public partial class IndexesTableControl
{
    public IndexesTableControl()
    {
        InitializeComponent();
        // Removing before adding keeps exactly one InitColumns entry, even when DataContext change
        // has already added it or Loaded fires more than once.
        Loaded += (s, e) => { _tableChanged?.Remove(InitColumns); _tableChanged?.Add(InitColumns); };
        Unloaded += (s, e) => _tableChanged?.Remove(InitColumns);
    }

    /// <summary>The handlers of the table whose columns this grid shows.</summary>
    private List<Action<IndexesTableVM>> _tableChanged;

    private RadGridView _grid = null;

    /// <summary>
    /// Called through TableChanged with the new table. It does nothing until a grid has been stored
    /// by the DataContext handler.
    /// </summary>
    private void InitColumns(IndexesTableVM vm)
    {
        if (_grid != null)
        {
            _grid.Columns.Clear();
            // The first column shows each row's Header. It is read-only, unsortable and 140 wide.
            var column = new GridViewDataColumn {DataMemberBinding = new Binding {Path = new PropertyPath("Header")},
                                                       IsSortable = false, IsReadOnly = true, Width = 140};
            _grid.Columns.Add(column);
            // One column per band, in the order of vm.Bands. For example, a band of 1000 binds to
            // Value.Values[1000] and is shown with N1, such as 12.3.
            for (int i = 0; i < vm.Bands.Length; i++)
            {
                column = new GridViewDataColumn {
                    Header = vm.Bands[i].ToString().GetKilo("Hz"),
                        DataMemberBinding = new Binding 
                        { 
                            Path = new PropertyPath($"Value.Values[{vm.Bands[i]}]")
                            , StringFormat = "N1"
                        }
                    , IsSortable = false, IsReadOnly = true
                };
                _grid.Columns.Add(column);
            }
        }
    }
    
    private void GridIndexes_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is RadGridView grid)
        {
            // The handler is dropped from the previous table before anything else. If the new
            // context has no active partition, _tableChanged stays null and no table will call
            // InitColumns.
            _tableChanged?.Remove(InitColumns);
            _tableChanged = null;
            if (DataContext is AnalisiNavigationItem ani && ani.MainVM.PartitionAttiva != null)
            {
                // The grid has the item to select, we use this in a DataTrigger
                grid.SetBinding(RadGridView.ItemsSourceProperty, new Binding()
                {
                    Path = new PropertyPath ($"MainVM.Partitions[{ani.MainVM.PartitionAttiva.Partition.Id}].Indexes.Table.TableBase"
                    )}
                );
                // One InitColumns handler is kept on TableChanged: removed when the DataContext
                // changes or the control unloads, added again when it loads.
                _tableChanged = ani.MainVM.PartitionAttiva.Indexes.Table.TableChanged;
                _tableChanged.Add(InitColumns);
                // The grid is stored only here, so InitColumns has a grid to fill only after a
                // valid DataContext has been seen.
                _grid = grid;
            }
        }
    }
    

    /// <summary>
    /// The row last found under the mouse by PreviewMouseMove. The tooltip handler reads it.
    /// </summary>
    private GridViewRow _mouseOnRow;

    private void GridIndexes_ToolTipOpening(object sender, RoutedEventArgs e)
    {
        if (sender is RadGridView grid)
        {
            if (_mouseOnRow?.Item is IndexSpectreValue value && !string.IsNullOrEmpty(value.Tooltip))
            {
                grid.SetValue(RadToolTipService.ToolTipContentProperty, value.Tooltip);
            }
            else
            {
                // Marking the event handled keeps the tooltip closed when the row under the
                // pointer has no tooltip text.
                e.Handled = true;
            }
        }
    }

    private void GridIndexes_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (sender is RadGridView grid)
        {
            var pos = e.GetPosition(grid);
            // Hit-tests the pointer position and walks up from the element hit to its GridViewRow.
            // Over a header or empty space no row is found, and the tooltip content is cleared.
            if (VisualTreeHelper.HitTest(grid, pos)?.VisualHit is FrameworkElement element)
            {
                _mouseOnRow = element.ParentOfType<GridViewRow>();
                if (_mouseOnRow?.Item is IndexSpectreValue value && !string.IsNullOrEmpty(value.Tooltip))
                {
                    grid.SetValue(RadToolTipService.ToolTipContentProperty, value.Tooltip);
                }
                else
                {
                    grid.SetValue(RadToolTipService.ToolTipContentProperty, null);
                }
            }
        }
    }
}
