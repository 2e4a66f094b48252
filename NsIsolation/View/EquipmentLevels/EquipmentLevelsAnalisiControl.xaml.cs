/*
 * Sets the headers of three docking panes (time history, spectral and table) by binding each one
 * to the Header of the matching part of the active equipment's Levels. Each Loaded handler builds
 * its binding path when the pane loads, with the active equipment's Id written into the path as an
 * indexer key. If the DataContext is not an AnalisiNavigationItem, or no equipment is active, no
 * binding is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MiriLia.NsModules.NsIsolation.ViewModel;
using Telerik.Windows.Controls;
using HeaderedContentControl = Telerik.Windows.Controls.HeaderedContentControl;

namespace MiriLia.NsModules.NsIsolation.View.EquipmentLevels;

public partial class EquipmentLevelsAnalisiControl : UserControl
{
    public EquipmentLevelsAnalisiControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The binding has no source, so its path is resolved against the pane's DataContext. With
    /// active equipment Id 7, the path is "MainVM.Equipments[7].Levels.TimeHistory.Header".
    /// </summary>
    private void PaneTH_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is RadPane pane)
        {
            // The Id is read once, here, so a later change of EquipmentAttivo does not rebind the
            // header.
            if (DataContext is AnalisiNavigationItem itemNavigation && itemNavigation.MainVM.EquipmentAttivo is not null)
            {
                pane.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(
                    $"MainVM.Equipments[{itemNavigation.MainVM.EquipmentAttivo.Id}].Levels.TimeHistory.Header"));
            }
        }
    }
    /// <summary>
    /// Same pattern as the time-history pane, but it targets Levels.Spectral.
    /// </summary>
    private void PaneSpectral_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is RadPane pane)
        {
            if (DataContext is AnalisiNavigationItem itemNavigation && itemNavigation.MainVM.EquipmentAttivo is not null)
            {
                pane.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(
                    $"MainVM.Equipments[{itemNavigation.MainVM.EquipmentAttivo.Id}].Levels.Spectral.Header"));
            }
        }
    }
    /// <summary>
    /// Same pattern again, but it targets Levels.Table.
    /// </summary>
    private void PaneTable_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is RadPane pane)
        {
            if (DataContext is AnalisiNavigationItem itemNavigation && itemNavigation.MainVM.EquipmentAttivo is not null)
            {
                pane.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(
                    $"MainVM.Equipments[{itemNavigation.MainVM.EquipmentAttivo.Id}].Levels.Table.Header"));
            }
        }
    }
}
