/*
 * Wires a spectral grid and plot to the currently active equipment once each element has loaded.
 * Each Loaded handler uses the same guard: the DataContext must be an AnalisiNavigationItem whose
 * MainVM has an EquipmentAttivo whose Id is also a key in MainVM.Equipments. The grid handlers
 * build binding paths with that Id written in as an indexer, so the bindings stay on that
 * equipment until Loaded runs again. The plot handler creates a ScottPlott.EquipmentSpectralIndex
 * and stores it on the equipment's Spectral table.
 */
using MiriLia.NsModules.NsIsolation.ViewModel;
using Telerik.Windows.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Logica di interazione per EquipmentIndexesSpectralControl.xaml
    /// </summary>
    public partial class EquipmentIndexesSpectralControl : UserControl
    {
        /// <summary>
        /// Holds the instance built by the most recent PlotLxy_Loaded; each later Loaded replaces
        /// it.
        /// </summary>
        ScottPlott.EquipmentSpectralIndex _plot;
		public EquipmentIndexesSpectralControl()
        {
            InitializeComponent();
        }

        private void GridLxy_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is AnalisiNavigationItem ani)
            {
                if (ani.MainVM?.EquipmentAttivo != null)
                {
                    // Ensures the indexer in the binding paths below names an existing key; if it
                    // does not, the grid is left unbound.
                    if (ani.MainVM.Equipments.ContainsKey(ani.MainVM.EquipmentAttivo.Id))
                    {
                        if (sender is RadGridView rgv)
                        {
                            // With no Source set, the path resolves against the grid's
                            // DataContext; for an Id of 7 it becomes
                            // MainVM.Equipments[7].Index.Table.Spectral.Spectre.
                            rgv.SetBinding(RadGridView.ItemsSourceProperty, new Binding()
                            {
                                Path = new PropertyPath($"MainVM.Equipments[{ani.MainVM.EquipmentAttivo.Id}].Index.Table.Spectral.Spectre")
                            });
                            // Cast throws if any column is not a GridViewDataColumn. The same
                            // header binding is also set in ValueCol_Loaded, and whichever runs
                            // last replaces the other.
                            var vCol = rgv.Columns.Cast<GridViewDataColumn>().FirstOrDefault((c) => c.Name == "ValueCol");
                            if (vCol != null)
                            {
                                vCol.SetBinding(GridViewDataColumn.HeaderProperty, new Binding()
                                {
                                    Path = new PropertyPath($"MainVM.Equipments[{ani.MainVM.EquipmentAttivo.Id}].HeaderSpectre")
                                });
                            }
                        }
                    }
                }
            }

        }

        private void PlotLxy_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is AnalisiNavigationItem ani)
            {
                if (ani.MainVM?.EquipmentAttivo != null)
                {
                    if (ani.MainVM.Equipments.ContainsKey(ani.MainVM.EquipmentAttivo.Id))
                    {
                        if (sender is ScottPlot.WpfPlot plot)
                        {

                            // Reads the Spectral table through EquipmentAttivo directly rather
                            // than through the Equipments entry checked above.
                            _plot = new ScottPlott.EquipmentSpectralIndex(plot, ani.MainVM, ani.MainVM.EquipmentAttivo.Index.Table.Spectral, false);

                            // Puts the plot on the Spectral table so code holding that table can
                            // reach it; a later Loaded overwrites it with a new instance.
                            ani.MainVM.EquipmentAttivo.Index.Table.Spectral.ScottPlott = _plot;
                        }

                    }
                }
            }
        }

        private void ValueCol_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is AnalisiNavigationItem ani)
            {
                if (ani.MainVM?.EquipmentAttivo != null)
                {
                    if (ani.MainVM.Equipments.ContainsKey(ani.MainVM.EquipmentAttivo.Id))
                    {
                        if (sender is GridViewDataColumn col)
                        {
                            col.SetBinding(GridViewDataColumn.HeaderProperty, new Binding()
                            {
                                Path = new PropertyPath($"MainVM.Equipments[{ani.MainVM.EquipmentAttivo.Id}].HeaderSpectre")
                            });
                        }
                    }
                }
            }
        }
    }
}
