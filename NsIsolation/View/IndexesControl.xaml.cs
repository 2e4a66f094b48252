/*
 * Wires parts of the indexes view to the active partition of the navigation item in the
 * DataContext, building bindings in code because the binding path must contain that partition's
 * Id. Each handler runs when its element's DataContext changes or when the element loads. It
 * checks that the control's DataContext is an AnalisiNavigationItem with an active partition, then
 * binds into MainVM.Partitions[Id].Indexes for lists, selections, toggles, a command and header
 * text. The Id is written into the path string when the handler runs, so a binding keeps pointing
 * at that partition until the handler runs again; when a check fails, earlier bindings stay in
 * place.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using MiriLia.NsModules.NsIsolation.Model.Plot;
using MiriLia.NsModules.NsIsolation.ViewModel;
using Telerik.Windows.Controls;
using Binding = System.Windows.Data.Binding;
using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using UserControl = System.Windows.Controls.UserControl;
using HeaderedContentControl = Telerik.Windows.Controls.HeaderedContentControl;

namespace MiriLia.NsModules.NsIsolation.View;

/// <summary>
///     Logica di interazione per IndexesControl.xaml
/// </summary>
public partial class IndexesControl : UserControl
{
  public IndexesControl()
  {
    InitializeComponent();
  }
  /// <summary>
  /// Binds the combo's item list to Indici and its selection to IndiceSelected of the same
  /// partition; with Id 3 the paths read MainVM.Partitions[3].Indexes.Indici and
  /// MainVM.Partitions[3].Indexes.IndiceSelected. These bindings have no Source, so they resolve
  /// against the combo's own DataContext, while the checks look at the control's DataContext.
  /// </summary>
  private void ComboIndexes_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav )
    {
      var cb = sender as RadComboBox;
      if (cb != null)
      {
        if (nav.MainVM?.PartitionAttiva != null)
        {
          cb.SetBinding(ItemsControl.ItemsSourceProperty,new Binding()
          {
            Path = new PropertyPath($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.Indici")
          });
          cb.SetBinding(Selector.SelectedItemProperty,new Binding()
          {
            Path = new PropertyPath($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.IndiceSelected")
          });
        }
      }
    }
  }


  /// <summary>
  /// Same pattern as the index combo, bound to Posizioni and PosizioneSelected so the position list
  /// and the chosen position follow the same partition.
  /// </summary>
  private void ComboPosizioni_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav )
    {
      var cb = sender as RadComboBox;
      if (cb != null)
      {
        if (nav.MainVM?.PartitionAttiva != null)
        {
          cb.SetBinding(ItemsControl.ItemsSourceProperty,new Binding()
          {
            Path = new PropertyPath($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.Posizioni")
          });
          cb.SetBinding(Selector.SelectedItemProperty,new Binding()
          {
            Path = new PropertyPath($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.PosizioneSelected")
          });
        }
      }
    }
  }

  /// <summary>
  /// IsChecked binds two-way by default, so pressing the toggle writes ShowReference on the
  /// partition's Indexes.Plot object as well as showing it.
  /// </summary>
  private void ShowReferenceButton_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav )
    {
      var cb = sender as RadToggleButton;
      if (cb != null)
      {
        if (nav.MainVM?.PartitionAttiva != null)
        {
          cb.SetBinding(ToggleButton.IsCheckedProperty,new Binding()
          {
            Path = new PropertyPath($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.Plot.ShowReference")
          });
        }
      }
    }
  }

  /// <summary>
  /// Like the reference toggle, but bound to ShowShiftedReference on the same plot object.
  /// </summary>
  private void ShowShiftedReferenceButton_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav )
    {
      var cb = sender as RadToggleButton;
      if (cb != null)
      {
        if (nav.MainVM?.PartitionAttiva != null)
        {
          cb.SetBinding(ToggleButton.IsCheckedProperty,new Binding()
          {
            Path = new PropertyPath($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.Plot.ShowShiftedReference")
          });
        }
      }
    }
  }

  /// <summary>
  /// Binds the button's Command to the plot's RecalculateIndexesCommand, so clicking runs that
  /// command and its CanExecute drives the button's enabled state for the bound partition.
  /// </summary>
  private void Refreshindexes_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav )
    {
      var cb = sender as RadButton;
      if (cb != null)
      {
        if (nav.MainVM?.PartitionAttiva != null)
        {
          cb.SetBinding(ButtonBase.CommandProperty,new Binding()
          {
            Path = new PropertyPath($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.Plot.RecalculateIndexesCommand")
          });
        }
      }
    }
  }

  private void TablePane_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav && sender is RadPane pane )
    {
      AnalisiVM vm = nav.MainVM?.PartitionAttiva;
    }    
  }

  /// <summary>
  /// Sets the pane header from PlotHeader; the text follows that property, but the partition in the
  /// path stays fixed until the pane's DataContext changes again.
  /// </summary>
  private void IndexesPlotPane_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav )
    {
      var pane = sender as RadPane;
      if (pane != null)
      {
        if (nav.MainVM?.PartitionAttiva != null)
        {
          pane.SetBinding(HeaderedContentControl.HeaderProperty,new Binding()
          {
            Path = new PropertyPath($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.PlotHeader")
          });
        }
      }
    }
  }

  /// <summary>
  /// IsChecked binds two-way to UseOctave, so the switch both shows and sets that flag on the
  /// partition's Indexes.
  /// </summary>
  private void OctaveOrThirdButton_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav )
    {
      var cb = sender as RadToggleSwitchButton;
      if (cb != null)
      {
        if (nav.MainVM?.PartitionAttiva != null)
        {
          cb.SetBinding(ToggleButton.IsCheckedProperty,new Binding()
          {
            Path = new PropertyPath($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.UseOctave")
          });

        }
      }
    }
  }

  /// <summary>
  /// Runs on Loaded rather than on DataContext changes, and sets Source to the control's
  /// DataContext so the path resolves from the navigation item whatever the TextBlock's own
  /// DataContext is; the text comes from TableHeader.
  /// </summary>
  private void HaderIndexFixedPart_Loaded(object sender, RoutedEventArgs e)
  {
    
    if (DataContext is AnalisiNavigationItem nav )
    {
      var tb = sender as TextBlock;
      if (tb != null)
      {
        if (nav.MainVM?.PartitionAttiva != null)
        {
          var text1 = new Binding($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.TableHeader") { Source = DataContext };
          tb.SetBinding(TextBlock.TextProperty, text1);
        }
      }
    }
  }
  
  /// <summary>
  /// Binds FullName of the selected index, so the text changes whenever IndiceSelected is replaced
  /// or its FullName notifies a change.
  /// </summary>
  private void HeaderIndexDynamicPart_Loaded(object sender, RoutedEventArgs e)
  {
    
    if (DataContext is AnalisiNavigationItem nav )
    {
      var tb = sender as TextBlock;
      if (tb != null)
      {
        if (nav.MainVM?.PartitionAttiva != null)
        {
          var text1 = new Binding($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.IndiceSelected.FullName") { Source = DataContext };
          tb.SetBinding(TextBlock.TextProperty, text1);
        }
      }
    }
  }
    
  /// <summary>
  /// Binds the Run's text to the selected index's Name when it loads; RunName_DataContextChanged
  /// sets the same property, and whichever handler runs last replaces the other's binding.
  /// </summary>
  private void RunName_Loaded(object sender, RoutedEventArgs e)
  {
    
    if (DataContext is AnalisiNavigationItem nav )
    {
      var tb = sender as System.Windows.Documents.Run;
      if (tb != null)
      {
        if (nav.MainVM?.PartitionAttiva != null)
        {
          var text1 = new Binding($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.IndiceSelected.Name") { Source = DataContext };
          tb.SetBinding(System.Windows.Documents.Run.TextProperty, text1);
        }
      }
    }
  }
  /// <summary>
  /// Uses the same path as the Loaded handler but sets OneWay explicitly, so the Run only displays
  /// Name and does not write text back to it.
  /// </summary>
  private void RunName_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if (DataContext is AnalisiNavigationItem nav)
    {
      var tb = sender as System.Windows.Documents.Run;
      if (tb != null)
      {
        if (nav.MainVM?.PartitionAttiva != null)
        {
          // Creiamo un Binding esplicito
          var binding = new Binding($"MainVM.Partitions[{nav.MainVM.PartitionAttiva.Partition.Id}].Indexes.IndiceSelected.Name")
          {
            Source = DataContext,
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
          };

          // Attaches the binding through BindingOperations, with the same effect as calling
          // SetBinding on the Run itself.
          BindingOperations.SetBinding(tb, System.Windows.Documents.Run.TextProperty, binding);
        }
      }
    }
  }
  
  

}
