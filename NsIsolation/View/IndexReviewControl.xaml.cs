/*
 * Exposes a Normativa dependency property on this review control. On each DataContext change it
 * binds that property to the Normativa of the active partition, located by its Id in
 * MainVM.Partitions. Nothing is rebound when the DataContext is not an AnalisiNavigationItem or no
 * partition is active.
 */
using System.Windows;
using System.Windows.Data;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.View;

/// <summary>
/// Lógica de interacción para IndexReviewControl.xaml
/// </summary>
public partial class IndexReviewControl
{
    /// <summary>
    /// Registered with no default metadata, so the value stays null until the binding set on
    /// DataContext change resolves.
    /// </summary>
    public static readonly DependencyProperty NormativaProperty = DependencyProperty.Register("Normativa", typeof (NormativaBuilding), typeof (IndexReviewControl));

    public NormativaBuilding Normativa
    {
        get => (NormativaBuilding) GetValue(NormativaProperty);
        set => SetValue(NormativaProperty, value);
    }

    public IndexReviewControl()
    {
        InitializeComponent();
    }

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is IndexReviewControl iRc && DataContext is AnalisiNavigationItem ani)
        {
            if (ani.MainVM.PartitionAttiva != null)
            {
                // The binding is set on the control itself. Its path resolves against this
                // control's own DataContext, the navigation item.
                iRc.SetBinding(NormativaProperty, new Binding()
                {
                    Path = new PropertyPath ($"MainVM.Partitions[{ani.MainVM.PartitionAttiva.Partition.Id}].Partition.Normativa"
                    )}
                );
            }
        }
    }
}
