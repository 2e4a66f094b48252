/*
 * Code-behind for a reverberation-time plot control that builds its plot and toolbar bindings once
 * its DataContext becomes an AnalisiNavigationItem. When the active analysis has an active
 * reverberation table, a ScottPlotReverbTime is created over the ReverbTimePlot element and handed
 * to the view model's TimePlot. The toolbar toggles and the dynamic-max combo box are then bound
 * by string paths into either the active partition or the active equipment. Button handlers
 * forward to the stored plot, and the Loaded and DataContextChanged handlers attach TimePlot
 * commands to Telerik buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using MiriLia.NsModules.NsIsolation.Converter;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for ReverbTimePlotControl.xaml
    /// </summary>
    public partial class ReverbTimePlotControl : UserControl
    {
        /// <summary>
        /// Null until a DataContext with an active reverberation table arrives; the button handlers
        /// use ?. so clicks before that do nothing.
        /// </summary>
        private ScottPlotReverbTime _plot;

        public ReverbTimePlotControl()
        {
            InitializeComponent();
            // The plot and bindings depend on the view model, which is not available during
            // construction, so all setup waits for DataContext changes.
            this.DataContextChanged += ReverbTimePlotControl_DataContextChanged;
        }

        /// <summary>
        /// Rebinds the toolbar to the partition with the given id, using paths resolved against
        /// this control's DataContext; if the id is not in Partitions, nothing is rebound and
        /// earlier bindings stay.
        /// </summary>
        private void SetToolbarBindingPartition(string id, IsolationMainVM mainVM)
        {
            if (mainVM?.Partitions.ContainsKey(id) == true)
            {
                ButtonShowSchroeder.SetBinding(Telerik.Windows.Controls.RadToggleButton.IsCheckedProperty, new Binding()
                {
                    Path = new PropertyPath($"MainVM.Partitions[{id}].Reverberation.TimePlot.ShowSchroeder")
                });
                // The Schroeder toggle is enabled according to the decay type of the table's
                // selected detail, converted by DecayTypetoEnableSchroeder.
                ButtonShowSchroeder.SetBinding(Telerik.Windows.Controls.RadToggleButton.IsEnabledProperty, new Binding()
                {
                    Path = new PropertyPath($"MainVM.Partitions[{id}].Reverberation.Table.DetailSelected.DecayType"),
                    Converter = new DecayTypetoEnableSchroeder()
                });
                ButtonShowDifferentialTicks.SetBinding(Telerik.Windows.Controls.RadToggleButton.IsCheckedProperty, new Binding()
                {
                    Path = new PropertyPath($"MainVM.Partitions[{id}].Reverberation.TimePlot.ShowDifferentialTicks")
                });
                DynamicMaxComboBox.SetBinding(Telerik.Windows.Controls.RadComboBox.ItemsSourceProperty, new Binding()
                {
                    Path = new PropertyPath($"MainVM.Partitions[{id}].Reverberation.TimePlot.AlgoritmiIdentificazioneDinamicaMax"),
                    Mode = BindingMode.TwoWay
                });
                // The selected dynamic-max algorithm is written back to the time plot view model
                // as well as read from it.
                DynamicMaxComboBox.SetBinding(Telerik.Windows.Controls.RadComboBox.SelectedItemProperty, new Binding()
                {
                    Path = new PropertyPath($"MainVM.Partitions[{id}].Reverberation.TimePlot.SelectedDynamicMax"),
                    Mode = BindingMode.TwoWay
                });
            }
        }

        /// <summary>
        /// Same bindings as the partition variant, but keyed into Equipments and taking the decay
        /// type from TableEquipment rather than Table.
        /// </summary>
        private void SetToolbarBindingEquipment(string id, IsolationMainVM mainVM)
        {
            if (mainVM?.Equipments.ContainsKey(id) == true)
            {
                ButtonShowSchroeder.SetBinding(Telerik.Windows.Controls.RadToggleButton.IsCheckedProperty, new Binding()
                {
                    Path = new PropertyPath($"MainVM.Equipments[{id}].Reverberation.TimePlot.ShowSchroeder")
                });
                ButtonShowSchroeder.SetBinding(Telerik.Windows.Controls.RadToggleButton.IsEnabledProperty, new Binding()
                {
                    Path = new PropertyPath($"MainVM.Equipments[{id}].Reverberation.TableEquipment.DetailSelected.DecayType"),
                    Converter = new DecayTypetoEnableSchroeder()
                });
                ButtonShowDifferentialTicks.SetBinding(Telerik.Windows.Controls.RadToggleButton.IsCheckedProperty, new Binding()
                {
                    Path = new PropertyPath($"MainVM.Equipments[{id}].Reverberation.TimePlot.ShowDifferentialTicks")
                });
                DynamicMaxComboBox.SetBinding(Telerik.Windows.Controls.RadComboBox.ItemsSourceProperty, new Binding()
                {
                    Path = new PropertyPath($"MainVM.Equipments[{id}].Reverberation.TimePlot.AlgoritmiIdentificazioneDinamicaMax"),
                    Mode = BindingMode.TwoWay
                });
                DynamicMaxComboBox.SetBinding(Telerik.Windows.Controls.RadComboBox.SelectedItemProperty, new Binding()
                {
                    Path = new PropertyPath($"MainVM.Equipments[{id}].Reverberation.TimePlot.SelectedDynamicMax"),
                    Mode = BindingMode.TwoWay
                });
            }
        }

        private void ReverbTimePlotControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is AnalisiNavigationItem analisi)
            {
                // Without an active table, no plot is built and any earlier plot and bindings are
                // kept.
                if (analisi?.MainVM?.AnalisiAttiva?.Reverberation?.TableActive is ReverbTableVM table && table is not null)
                {
                    // A fresh plot is created on each qualifying DataContext change and also
                    // stored on the view model's TimePlot, so both refer to the same instance the
                    // buttons use.
                    this._plot = new ScottPlotReverbTime(this.ReverbTimePlot, Window.GetWindow(this), table, "", null);
                    analisi.MainVM.AnalisiAttiva.Reverberation.TimePlot.Plot = _plot;
                    // A partition with a non-empty id takes precedence over the equipment; with
                    // neither, the toolbar stays unbound.
                    if (!string.IsNullOrEmpty(analisi.MainVM.PartitionAttiva?.Partition.Id))
                    {
                        SetToolbarBindingPartition(analisi.MainVM.PartitionAttiva.Partition.Id, analisi.MainVM);
                    } else if (!string.IsNullOrEmpty(analisi.MainVM.EquipmentAttivo?.Equipment.Id))
                    {
                        SetToolbarBindingEquipment(analisi.MainVM.EquipmentAttivo.Equipment.Id, analisi.MainVM);
                    }
                }
            }
        }

        /// <summary>
        /// Wires the confirm command from the time plot onto the button; it looks at this control's
        /// DataContext, not the button's.
        /// </summary>
        private void ConfermaTempoRiverbero_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is Telerik.Windows.Controls.RadButton btn)
            {
                if (this.DataContext is AnalisiNavigationItem analisi)
                {
                    if (analisi?.MainVM?.AnalisiAttiva?.Reverberation?.TimePlot is { } timePlot 
                        && timePlot != null)
                    {
                        btn.Command = timePlot.ConfirmReverberationTimeCommand;
                    }
                }
            }
            return;
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            this._plot?.Refresh();
        }

        /// <summary>
        /// Opens the time history of the measurement selected in the reverberation table as a
        /// table; the window follows the table's band and measurement while it is open.
        /// </summary>
        private void ButtonTableView_Click(object sender, RoutedEventArgs e)
        {
            // Opens only when MainVM has no TableVM yet, the active table has a selected
            // measurement, and CachedMeasures holds an entry under the concatenation of that
            // measurement's Id and measureId; otherwise the click does nothing.
            if (DataContext is AnalisiNavigationItem analisi && analisi.MainVM.TableVM == null
                && analisi.MainVM.AnalisiAttiva?.Reverberation?.TableActive?.MisuraSelected is { } misura
                && analisi.MainVM.CachedMeasures.GetValueOrDefault(misura.Id + misura.measureId) is { } th)
            {
                // The window is owned by this control's window and shown modelessly, receiving the
                // reverberation bands and the measurement's Label2.
                new MiriLia.NsModules.View.MeasurementTableView(analisi.MainVM, th, analisi.MainVM.AnalisiAttiva.GetBandsReverberation(), misura.Label2)
                { Owner = Window.GetWindow(this) }.Show();
            }
        }

        private void ZoomDecay_Click(object sender, RoutedEventArgs e)
        {
            _plot?.ZoomDecay();
        }

        /// <summary>
        /// Attaches the reset command without a parameter when the button loads.
        /// </summary>
        private void ResetReverberation_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Telerik.Windows.Controls.RadButton btn)
            {
                if (this.DataContext is AnalisiNavigationItem analisi)
                {
                    if (analisi?.MainVM?.AnalisiAttiva?.Reverberation?.TimePlot is { } timePlot
                        && timePlot != null)
                    {
                        btn.Command = timePlot.ResetReverberationCommand;
                    }
                }
            }
        }

        private void ReloadReverberation_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Telerik.Windows.Controls.RadButton btn)
            {
                if (this.DataContext is AnalisiNavigationItem analisi)
                {
                    if (analisi?.MainVM?.AnalisiAttiva?.Reverberation?.TimePlot is { } timePlot
                        && timePlot != null)
                    {
                        btn.Command = timePlot.ResetReverberationCommand;
                        // This is the only difference from the reset button: the same command
                        // receives 0 as its parameter.
                        btn.CommandParameter = 0;
                    }
                }
            }
        }
    }
}
