/*
 * Grid of the partition reviews that belong to the active unit review. When the grid loads, its
 * bindings are built with the active review's unit Id as an indexer key into UnitReviews, so the
 * rows, the selection and the context-menu command all use the same entry. A button inside a row
 * selects that row before running the open-partition command, and F5 refreshes the active review.
 * ApartmentId is read from the Tag of the hosting pane.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MiriLia.NsModules.NsIsolation.ViewModel;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace MiriLia.NsModules.NsIsolation.View;

public partial class UnitReviewControl : UserControl, IUnitReviewControl
{
    public UnitReviewControl()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Gives an empty string when the parent is not a RadPane or its Tag is null; otherwise it
    /// gives the Tag's text.
    /// </summary>
    public string ApartmentId => (Parent as RadPane)?.Tag?.ToString() ?? string.Empty;

    private void GridReview_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is not IsolationMainVM mainVM) return;

        if (sender is RadGridView grid)
        {
            if (mainVM.ReviewAttiva != null)
            {
                // For unit Id 12 the path becomes "UnitReviews[12].Reviews". It is resolved
                // against the grid's DataContext and stays fixed after load, even if ReviewAttiva
                // changes.
                grid.SetBinding(RadGridView.ItemsSourceProperty, new Binding(
                    $"UnitReviews[{mainVM.ReviewAttiva.Unit.Id}].Reviews"
                ));

                // TwoWay, so choosing a row writes back to SelectedPartition, and a change made in
                // code moves the grid's selection.
                grid.SetBinding(RadGridView.SelectedItemProperty, new Binding(
                    $"UnitReviews[{mainVM.ReviewAttiva.Unit.Id}].SelectedPartition"
                ) { Mode = BindingMode.TwoWay });

                // Hides the cursors tab whenever the grid loads while a review is active.
                mainVM.ShowCursorsTab = false;
            }
        }
    }

    private void ClasseAcusticaColumn_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is not IsolationMainVM vm) return;

        if (sender is GridViewDataColumn c)
        {
            // A new binding is assigned on every DataContext change, but only while the control's
            // DataContext is an IsolationMainVM. The path is evaluated against each row's item.
            c.DataMemberBinding =
                new Binding("Unit.ClasseEdificioId");
        }
    }

    /// <summary>
    /// Finds a column by its unique name. It returns null when the column is missing or is not an
    /// expression column; otherwise it replaces that column's expression.
    /// </summary>
    private static GridViewExpressionColumn? ExpressionColumn(RadGridView grid,
        Expression<Func<PartitionReview, object>> expression, string uinqueName)
    {
        var column = grid.Columns[uinqueName] as GridViewExpressionColumn;
        if (column != null)
            column.Expression = expression;
        return column;
    }
    private void ApriPartizioneMI_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is RadMenuItem mi)
        {
            if (DataContext is IsolationMainVM mainVM && mainVM.ReviewAttiva != null)
            {
                mi.SetBinding(RadMenuItem.CommandProperty, new Binding(
                    $"UnitReviews[{mainVM.ReviewAttiva.Unit.Id}].ApriPartizioneCommand"
                ));
            }
        }
    }

    private void RadButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is RadButton button)
        {
            if (DataContext is not IsolationMainVM mainVM || mainVM.ReviewAttiva is null) return;
            // Buttons that are not inside a grid are ignored.
            if (button.ParentOfType<RadGridView>() is null) return;

            if (button.ParentOfType<GridViewRow>() is GridViewRow row)
            {
                // The row is selected first, so the command runs with the clicked row as the
                // selection. The two-way binding also pushes that row into SelectedPartition. If
                // the command is null, nothing runs.
                if (row.ParentOfType<RadGridView>() is RadGridView grid)
                    grid.SelectedItem = row.Item;

                mainVM.ReviewAttiva.ApriPartizioneCommand?.Execute(null);
            }
        }
    }

    private void GridReview_KeyUp(object sender, KeyEventArgs e)
    {
        if (DataContext is not IsolationMainVM vm)
        {
            return;
        }

        if (vm.ReviewAttiva is null)
        {
            return;
        }

        // Acts on key release; every key except F5 is ignored.
        if (e.Key == Key.F5) // Refresh
        {
            vm.ReviewAttiva.Refresh();
        }
    }
}
