/*
 * Rebinds this panel's numeric up-downs and combo boxes to the indexes of the active partition
 * each time their DataContext changes. Every handler builds a binding path without a Source, so
 * the path resolves against the control's own DataContext, an AnalisiNavigationItem. The path
 * indexes MainVM.Partitions by the active partition's Id. When the DataContext is of another type,
 * or no partition is active, the handlers leave any earlier binding in place. Changing the
 * normative selection tells the active partition's indexes to react.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MiriLia.NsModules.NsIsolation.ViewModel;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View;

/// <summary>
/// Lógica de interacción para IndexParametersControl.xaml
/// </summary>
public partial class IndexParametersControl
{
    public IndexParametersControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Binds the value to T0D of the partition active at this moment. For example, Id 3 gives
    /// MainVM.Partitions[3].Indexes.T0D. The Id is written into the path as a literal, so the
    /// binding stays on that partition until the next DataContext change, even if PartitionAttiva
    /// changes first.
    /// </summary>
    private void UpDownT0_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is AnalisiNavigationItem ani)
        {
            if (sender is RadNumericUpDown nud && ani.MainVM.PartitionAttiva != null)
            {
                nud.SetBinding(RadNumericUpDown.ValueProperty, new Binding()
                {
                    Path = new PropertyPath ($"MainVM.Partitions[{ani.MainVM.PartitionAttiva.Partition.Id}].Indexes.T0D"
                    )}
                );
            }
        }
    }

    /// <summary>
    /// Same rebinding as the T0 up-down, aimed at A0D.
    /// </summary>
    private void UpDownA0D_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is AnalisiNavigationItem ani)
        {
            if (sender is RadNumericUpDown nud && ani.MainVM.PartitionAttiva != null)
            {
                nud.SetBinding(RadNumericUpDown.ValueProperty, new Binding()
                {
                    Path = new PropertyPath ($"MainVM.Partitions[{ani.MainVM.PartitionAttiva.Partition.Id}].Indexes.A0D"
                    )}
                );
            }
        }
    }

    /// <summary>
    /// Same rebinding again, aimed at A0L.
    /// </summary>
    private void UpDownA0L_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is AnalisiNavigationItem ani)
        {
            if (sender is RadNumericUpDown nud && ani.MainVM.PartitionAttiva != null)
            {
                nud.SetBinding(RadNumericUpDown.ValueProperty, new Binding()
                {
                    Path = new PropertyPath ($"MainVM.Partitions[{ani.MainVM.PartitionAttiva.Partition.Id}].Indexes.A0L"
                    )}
                );
            }
        }
    }

    private void ComboRefReq_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is AnalisiNavigationItem ani)
        {
            if (sender is RadComboBox combo && ani.MainVM.PartitionAttiva != null)
            {
                // ItemsSource and SelectedItem both point into the same partition's indexes, so
                // the reference frequency is picked from that partition's table Bands.
                combo.SetBinding(RadComboBox.ItemsSourceProperty, new Binding()
                {
                    Path = new PropertyPath ($"MainVM.Partitions[{ani.MainVM.PartitionAttiva.Partition.Id}].Indexes.Table.Bands"
                    )}
                );
                combo.SetBinding(RadComboBox.SelectedItemProperty, new Binding()
                    {
                        Path = new PropertyPath($"MainVM.Partitions[{ani.MainVM.PartitionAttiva.Partition.Id}].Indexes.ReferenceFrequency"
                    )}
                );
            }
        }
    }

    private void ComboNormative_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is AnalisiNavigationItem ani)
        {
            // The ItemsSource is set only once; the Normativa binding follows the active partition
            // on every DataContext change.
            if (sender is RadComboBox combo && ani.MainVM.PartitionAttiva != null)
            {
                // ItemsSource comes from the global configurator instance rather than from the
                // partition, so later calls leave it unchanged.
                if (combo.ItemsSource == null)
                    combo.ItemsSource = Configurator.Instance.MainSettings2.NormativeBuilding;
                combo.SetBinding(RadComboBox.SelectedItemProperty, new Binding()
                    {
                        Path = new PropertyPath($"MainVM.Partitions[{ani.MainVM.PartitionAttiva.Partition.Id}].Partition.Normativa"
                    )}
                );
            }
        }
    }

    private void NormativaReview_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Reads PartitionAttiva when the event fires. That can be a different partition from the one
    /// whose Id is written into the SelectedItem binding path.
    /// </summary>
    private void ComboNormative_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is AnalisiNavigationItem ani && sender is RadComboBox && ani.MainVM.PartitionAttiva != null)
        {
            ani.MainVM.PartitionAttiva.Indexes.NormativaChanged();
        }
    }
}
