/*
 * Code-behind for a partition's pane that wires its controls to the AnalisiVM held in ViewModel.
 * Each Loaded handler acts only once that view model's partition is registered in
 * MainVM.Partitions. It then binds the control by path to that partition's entry
 * (Partitions[id].…) or hands it a command from the view model. PlotScaleSetting_Loaded and
 * PlotDecayMulti_Loaded also install callbacks on the view model, so that it can open the axis
 * dialog, close this partition's tab and open the multi-decay window. Those callbacks are assigned
 * only when those buttons load.
 */
using MiriLia.NsModules.NsIsolation.Interface;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.Enumeratori;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation.Multi;
using MiriLia.NsUtility;
using MiriLia.NsModules;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries.Converter;
using MiriLia.NsModules.ResourceDictionaries.ViewModel;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for PartitionTabControl.xaml
    /// </summary>
    public partial class PartitionTabControl : UserControl, IPlotTabControl
    {
        // A dependency property: the pane's tabs get their navigation item once this analysis is the active one.
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(AnalisiVM), typeof(PartitionTabControl));
        public AnalisiVM ViewModel { get => (AnalisiVM)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }
        /// <summary>
        /// Read from the Tag of the hosting RadPane, and empty when the control is not hosted
        /// directly in one.
        /// </summary>
        public string PartitionId => (Parent as RadPane)?.Tag?.ToString() ?? String.Empty;
        public PartitionTabControl()
        {
            InitializeComponent();

        }

        private void AxisSettingsChanged(AxisSettings settings)
        {

        }

        /// <summary>
        /// Returns the confirmed settings, or null when there is no view model, when the dialog is
        /// not confirmed, or when the dialog exposes no view model.
        /// </summary>
        private AxisSettings AxisSettingsDlg(AxisSettings settings)
        {
            AxisSettings result = null;
            if (ViewModel != null)
            {
                var dlg = new AxisSettingsView(ViewModel.MainVM, settings);
                if (dlg.ShowDialog(Window.GetWindow(this)) == true)
                {
                    result = dlg.ViewModel?.GetSettings();
                }
                ;
            }
            ;
            return result;
        }

        private void ComboPosizioniSorgente_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is RadComboBox box)
            {
                // The ItemsSource null check keeps a repeated Loaded from setting the source and
                // bindings again. The binding paths index Partitions by id and resolve against the
                // box's inherited DataContext.
                if (ViewModel?.MainVM.Partitions.ContainsKey(ViewModel.Partition.Id) == true && box.ItemsSource == null)
                {
                    box.ItemsSource = ViewModel.Partition.PosizioniComplete;
                    box.SetBinding(ComboBox.SelectedItemProperty, new Binding()
                    {
                        Path = new PropertyPath("Partitions[" + ViewModel.Partition.Id + "].PosizioneSorgente"),
                        Mode = BindingMode.TwoWay
                    });
                    box.SetBinding(RadComboBox.IsEnabledProperty, new Binding()
                    {
                        Path = new PropertyPath("Partitions[" + ViewModel.Partition.Id + "].IsInternalTabIndexes"),
                        Converter = new ReverseBoolean(),
                        Mode = BindingMode.OneWay
                    });
                }
            }
        }

        private void ButtonSimplifyView_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleButton button)
            {
                if (ViewModel?.MainVM.Partitions.ContainsKey(ViewModel.Partition.Id) == true)
                {
                    button.SetBinding(RadToggleButton.IsCheckedProperty, new Binding()
                    {
                        Path = new PropertyPath("Partitions[" + ViewModel.Partition.Id + "].SimplifyView")
                    });
                }
            }
        }
        private void PlotScaleSetting_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is RadButton button)
            {
                if (ViewModel?.MainVM.Partitions.ContainsKey(ViewModel.Partition.Id) == true)
                {
                    // These assignments replace any callbacks set earlier, so the last such button
                    // to load for this view model is the one that receives them.
                    button.Command = ViewModel.AxisScaleSettingsCommand;
                    ViewModel.AxisSettingsAction = (s) => AxisSettingsDlg(s);
                    ViewModel.AxisSettingsChanged = (s) => AxisSettingsChanged(s);
                    ViewModel.CloseAction = (v) => ClosePartition(v);
                }
            }
        }

        private void ClosePartition(AnalisiVM vM)
        {
            // Finds an enclosing RadTabControl and removes the tab whose Tag text equals the
            // partition id. If either is not found, nothing happens.
            var tabCtrl = this.GetVisualParent<RadTabControl>();
            if (tabCtrl != null)
            {
                var elem = tabCtrl.Items.OfType<RadTabItem>().FirstOrDefault(i => i.Tag?.ToString() == vM.Partition.Id);
                if (elem != null)
                {
                    tabCtrl.Items.Remove(elem);
                }
                ;
            }
            ;
        }

        /// <summary>
        /// Used only to trace and log failures when opening the multi-decay window.
        /// </summary>
        private BaseLogged _log = new BaseLogged();
        private void PlotDecayMulti_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is RadButton button)
            {
                if (ViewModel?.MainVM.Partitions.ContainsKey(ViewModel.Partition.Id) == true)
                {
                    button.Command = ViewModel.Reverberation.TimePlot.MultiDecayCommand;
                    // The time plot opens its window through this callback, which stays unset
                    // until this button loads.
                    ViewModel.Reverberation.TimePlot.OpenMultiDecayWindow = (a, b, c) => OpenMultiDecayWindow(a, b, c);
                }
                ;
            }
            ;
        }
        private ReverbMultiDecayVM OpenMultiDecayWindow(ReverbTimePlotVM rtp, IAnalisiAttiva analisi, DinamicaSpectreValue detail)
        {
            _log.Log.Debug("Begin");
            ReverbMultiDecayVM vm = null;
            try
            {
                // Closed is subscribed before Show, so closing always reaches
                // ReverbMultiDecayView_Closed. If building or showing the view throws, the error
                // is logged and null is returned.
                var view = new ReverbMultiDecayView(rtp, analisi, detail);
                view.Closed += ReverbMultiDecayView_Closed;
                view.Show(Window.GetWindow(this));
                vm = view.ViewModel;
            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }
            _log.Log.Debug("End");
            return vm;
        }
        private void ReverbMultiDecayView_Closed(object sender, WindowClosedEventArgs e)
        {
            if (sender is ReverbMultiDecayView md)
            {
                // The partition is read at close time through PartitionAttiva, so the view model
                // is handed to whichever partition is active then.
                md.ViewModel?.MainVM.PartitionAttiva?.Reverberation.TimePlot.CloseMultiDecay(md.ViewModel);
            }
            ;
        }
    }
}
