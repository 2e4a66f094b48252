/*
 * Binds six grids, each hosted in an EquipmentProspetto1ValuesControl, to tables of the active
 * equipment once each host has loaded. The handlers share one pattern and differ only in the
 * property that ends the path: Prospetto1LAS, Prospetto1LCS, Prospetto1LAF, Prospetto1LCF,
 * Prospetto1LAeq or Prospetto1LCeq. Each handler checks that the sender is the host control, that
 * the DataContext is an AnalisiNavigationItem, and that EquipmentAttivo is set and its Id is a key
 * in MainVM.Equipments. Only then does it bind the host's IndexesGrid. The active Id is written
 * into the path text, so the grid stays on that equipment until Loaded fires again.
 */
using MiriLia.NsModules.NsIsolation.ViewModel;
using Telerik.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Logica di interazione per EquipmentIndexesTableControl.xaml
    /// </summary>
    public partial class EquipmentIndexesTableControl : UserControl
	{
		public EquipmentIndexesTableControl()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Expects the sender to be the host control rather than the grid; any other sender leaves
        /// everything unbound.
        /// </summary>
        private void LASgrid_Loaded(object sender, RoutedEventArgs e)
        {
            // The pattern match gives access to IndexesGrid, the inner grid that receives
            // ItemsSource.
            if (sender is EquipmentProspetto1ValuesControl rgv)
            {
                if (this.DataContext is AnalisiNavigationItem ani)
                {
                    if (ani.MainVM.EquipmentAttivo != null)
                    {
                        // Keeps the indexer in the path below pointing at an existing entry; if
                        // the key is absent, the grid keeps whatever ItemsSource it already had.
                        if (ani.MainVM.Equipments.ContainsKey(ani.MainVM.EquipmentAttivo.Id))
                        {
                            // The Binding has no Source, so it resolves against the DataContext
                            // that IndexesGrid sees; for an Id of 7 the path is
                            // MainVM.Equipments[7].Index.Table.Prospetto1LAS.
                            rgv.IndexesGrid.SetBinding(RadGridView.ItemsSourceProperty, new Binding($"MainVM.Equipments[{ani.MainVM.EquipmentAttivo.Id}].Index.Table.Prospetto1LAS"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as LASgrid_Loaded, ending the path at Prospetto1LCS.
        /// </summary>
        private void LCSgrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is EquipmentProspetto1ValuesControl rgv)
            {
                if (this.DataContext is AnalisiNavigationItem ani)
                {
                    if (ani.MainVM.EquipmentAttivo != null)
                    {
                        if (ani.MainVM.Equipments.ContainsKey(ani.MainVM.EquipmentAttivo.Id))
                        {
                            rgv.IndexesGrid.SetBinding(RadGridView.ItemsSourceProperty, new Binding($"MainVM.Equipments[{ani.MainVM.EquipmentAttivo.Id}].Index.Table.Prospetto1LCS"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as LASgrid_Loaded, ending the path at Prospetto1LAF.
        /// </summary>
        private void LAFgrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is EquipmentProspetto1ValuesControl rgv)
            {
                if (this.DataContext is AnalisiNavigationItem ani)
                {
                    if (ani.MainVM.EquipmentAttivo != null)
                    {
                        if (ani.MainVM.Equipments.ContainsKey(ani.MainVM.EquipmentAttivo.Id))
                        {
                            rgv.IndexesGrid.SetBinding(RadGridView.ItemsSourceProperty, new Binding($"MainVM.Equipments[{ani.MainVM.EquipmentAttivo.Id}].Index.Table.Prospetto1LAF"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as LASgrid_Loaded, ending the path at Prospetto1LCF.
        /// </summary>
        private void LCFgrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is EquipmentProspetto1ValuesControl rgv)
            {
                if (this.DataContext is AnalisiNavigationItem ani)
                {
                    if (ani.MainVM.EquipmentAttivo != null)
                    {
                        if (ani.MainVM.Equipments.ContainsKey(ani.MainVM.EquipmentAttivo.Id))
                        {
                            rgv.IndexesGrid.SetBinding(RadGridView.ItemsSourceProperty, new Binding($"MainVM.Equipments[{ani.MainVM.EquipmentAttivo.Id}].Index.Table.Prospetto1LCF"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as LASgrid_Loaded, ending the path at Prospetto1LAeq.
        /// </summary>
        private void LAeqgrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is EquipmentProspetto1ValuesControl rgv)
            {
                if (this.DataContext is AnalisiNavigationItem ani)
                {
                    if (ani.MainVM.EquipmentAttivo != null)
                    {
                        if (ani.MainVM.Equipments.ContainsKey(ani.MainVM.EquipmentAttivo.Id))
                        {
                            rgv.IndexesGrid.SetBinding(RadGridView.ItemsSourceProperty, new Binding($"MainVM.Equipments[{ani.MainVM.EquipmentAttivo.Id}].Index.Table.Prospetto1LAeq"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as LASgrid_Loaded, ending the path at Prospetto1LCeq.
        /// </summary>
        private void LCeqgrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is EquipmentProspetto1ValuesControl rgv)
            {
                if (this.DataContext is AnalisiNavigationItem ani)
                {
                    if (ani.MainVM.EquipmentAttivo != null)
                    {
                        if (ani.MainVM.Equipments.ContainsKey(ani.MainVM.EquipmentAttivo.Id))
                        {
                            rgv.IndexesGrid.SetBinding(RadGridView.ItemsSourceProperty, new Binding($"MainVM.Equipments[{ani.MainVM.EquipmentAttivo.Id}].Index.Table.Prospetto1LCeq"));
                        }
                    }
                }
            }
        }
    }
}
