/*
 * Code-behind for a report view. ChildrenWidth, a dependency property, is reset on every resize to
 * the control's actual width minus 45. A button click finds the enclosing RadGridView and sets
 * that grid's DataContext as the report's selected item in IsolationMainVM. Six Loaded handlers
 * bind an EquipmentProspetto1ValuesControl's IndexesGrid to one named collection each.
 */
using MiriLia.NsModules.NsIsolation.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.View;

/// <summary>
/// Interaction logic for IsolationReportControl.xaml
/// </summary>
public partial class IsolationReportControl : UserControl {

  #region DependencyProperty

  /// <summary>
  /// Stays at the 0.0 default until the first SizeChanged.
  /// </summary>
  public static readonly DependencyProperty ChildrenWidthProperty = DependencyProperty.Register("ChildrenWidth", typeof(double), typeof(IsolationReportControl), new PropertyMetadata(0.0));
  #endregion

  #region Constructors

  public IsolationReportControl() {
    InitializeComponent();
  }
  #endregion

  #region Properties

  public double ChildrenWidth {
    get { return (double)GetValue(ChildrenWidthProperty); }
    set { SetValue(ChildrenWidthProperty, value); }
  }

  #endregion


  #region ButtonAction

  /// <summary>
  /// If the sender is not a RadButton, the view model is missing, there is no grid ancestor, or the
  /// grid has no DataContext, nothing changes. A DataContext that is not an
  /// IReportIsolationComponent sets SelectedItem to null.
  /// </summary>
  private void RadButton_Click(object sender, RoutedEventArgs e) {
    var btn = sender as RadButton;
    if (btn != null) {
      var vm = this.DataContext as IsolationMainVM;
      if (vm != null) {
        var grid = btn.ParentOfType<RadGridView>();
        if (grid != null) {
          var dc = grid.DataContext;
          if (dc != null) {
            vm.ProjectVM.Report.SelectedItem = dc as IReportIsolationComponent;
          }
        }
      }
    }

  }
  #endregion

  #region Layout Event Handling
  private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {
    // For example, a width of 500 gives 455. Widths below 45 give a negative value.
    ChildrenWidth = ActualWidth - 45;
  }
  #endregion

  #region EquipmentProspetto1ValuesControl Event Handling

  private void LASgrid_Loaded(object sender, RoutedEventArgs e) {
    if(sender is EquipmentProspetto1ValuesControl c) {

      // These handlers differ only in the property path. The path is resolved against the grid's
      // data context.
      c.IndexesGrid.SetBinding(RadGridView.ItemsSourceProperty, new Binding("Prospetto1LAS"));
    
    }
  }

  private void LCSgrid_Loaded(object sender, RoutedEventArgs e) {
    if (sender is EquipmentProspetto1ValuesControl c) {

      c.IndexesGrid.SetBinding(RadGridView.ItemsSourceProperty, new Binding("Prospetto1LCS"));
    }
  }

  private void LAFgrid_Loaded(object sender, RoutedEventArgs e) {
    if (sender is EquipmentProspetto1ValuesControl c) {

      c.IndexesGrid.SetBinding(RadGridView.ItemsSourceProperty, new Binding("Prospetto1LAF"));
    }
  }

  private void LCFgrid_Loaded(object sender, RoutedEventArgs e) {
    if (sender is EquipmentProspetto1ValuesControl c) {

      c.IndexesGrid.SetBinding(RadGridView.ItemsSourceProperty, new Binding("Prospetto1LCF"));
    }
  }

  private void LAeqgrid_Loaded(object sender, RoutedEventArgs e) {
    if (sender is EquipmentProspetto1ValuesControl c) {

      c.IndexesGrid.SetBinding(RadGridView.ItemsSourceProperty, new Binding("Prospetto1LAeq"));
    }
  }

  private void LCeqgrid_Loaded(object sender, RoutedEventArgs e) {
    if (sender is EquipmentProspetto1ValuesControl c) {

      c.IndexesGrid.SetBinding(RadGridView.ItemsSourceProperty, new Binding("Prospetto1LCeq"));
    }
  }
  #endregion

}
