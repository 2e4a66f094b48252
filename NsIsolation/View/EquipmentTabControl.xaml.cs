/*
 * Shows one equipment analysis inside a Telerik pane and connects its view models' callbacks to
 * the UI. On Loaded, the AnalisiEquipmentVM in ViewModel gets delegates for closing its tab and
 * for the axis-settings dialog. The Loaded handlers of the child combos and buttons instead read
 * the IsolationMainVM from DataContext and bind each child by a path into its Equipments
 * dictionary, keyed by the active equipment. If no equipment is active when a child loads, that
 * child is left unbound. Multi-decay windows are opened on request from the time-plot view model
 * and reported back to it when they close.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsModules.ResourceDictionaries.Converter;
using MiriLia.NsModules.ResourceDictionaries.Interfaces;
using MiriLia.NsModules.ResourceDictionaries.ViewModel;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
	/// <summary>
	/// Logica di interazione per EquipmentTabControl.xaml
	/// </summary>
	public partial class EquipmentTabControl : UserControl, IEquipmentTabControl
	{
		private BaseLogged _log = new BaseLogged();

		public EquipmentTabControl()
		{
			InitializeComponent();
		}

		// A dependency property: the pane's tabs get their navigation item once this analysis is the active one.
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(AnalisiEquipmentVM), typeof(EquipmentTabControl));
		public AnalisiEquipmentVM ViewModel { get => (AnalisiEquipmentVM)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }

		/// <summary>
		/// Taken from the Tag of the RadPane that directly parents this control; it is an empty
		/// string when the parent is not a RadPane or has no Tag.
		/// </summary>
		public string EquipmentId
		{
			get
			{
				return (this.Parent as RadPane)?.Tag?.ToString() ?? string.Empty;
			}
		}

		/// <summary>
		/// Walks up the visual tree to the enclosing RadTabControl and removes the first RadTabItem
		/// whose Tag text equals the equipment id; it does nothing when either is missing.
		/// </summary>
		private void CloseEquipment(AnalisiEquipmentVM vM)
		{

			var tabControl = this.GetVisualParent<RadTabControl>();
			if (tabControl != null)
			{
				var tab = tabControl.Items
					.OfType<RadTabItem>()
					.FirstOrDefault(i => i.Tag?.ToString() == vM.Equipment.Id);
				if (tab != null)
					tabControl.Items.Remove(tab);
			}

		}

		/// <summary>
		/// Funzione richiamata quando uno o piu' axisSetting vengono modificati da un utente
		/// </summary>
		/// <param name="settings"></param>
		private void AxisSettingsChanged(AxisSettings settings)
		{
		}

		/// <summary>
		/// Function richiamata quando occorre una finestra di dialogo per nuove impostazioni assi grafico
		/// </summary>
		/// <param name="settings"></param>
		/// <returns></returns>
		private AxisSettings? AxisSettingsDlg(AxisSettings settings)
		{
			// Null means no new settings: the DataContext is not an IsolationMainVM, or ShowDialog
			// did not return true.
			AxisSettings? retVal = null;
			var vm = this.DataContext as IsolationMainVM;
			if (vm != null)
			{
				var window = new AxisSettingsView(vm, settings);
				if (window.ShowDialog(Window.GetWindow(this), null) == true)
				{
					retVal = window.ViewModel?.GetSettings();
				}
			}
			return retVal;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The delegates are assigned only if ViewModel is already set when the control loads;
			// a ViewModel assigned later is not wired here.
			if (this.ViewModel != null)
			{
				this.ViewModel.CloseAction = CloseEquipment;
				this.ViewModel.AxisSettingsAction = AxisSettingsDlg;
				this.ViewModel.AxisSettingsChanged = AxisSettingsChanged;
			}
		}

		private void ComboMisre_Loaded(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as IsolationMainVM;
			if (vm != null && vm.EquipmentAttivo != null && vm.Equipments.ContainsKey(vm.EquipmentAttivo.Equipment.Id))
			{
				var combo = sender as RadComboBox;
				if (combo != null)
				{
					// The active equipment's id is written into the path string, so the combo
					// stays tied to the analysis that was active at load; for id E1 the path
					// becomes Equipments[E1].MisureDisponibili.
					combo.SetBinding(RadComboBox.ItemsSourceProperty, new Binding($"Equipments[{vm.EquipmentAttivo.Id}].MisureDisponibili"));
					combo.SetBinding(Selector.SelectedItemProperty, new Binding($"Equipments[{vm.EquipmentAttivo.Id}].MisuraSelected"));
					// The combo is visible only while that equipment's IsLevelsTab is true,
					// converted through BooleanToVisibility.
					combo.SetBinding(UIElement.VisibilityProperty, new Binding($"Equipments[{vm.EquipmentAttivo.Id}].IsLevelsTab") { Converter = new BooleanToVisibility() });

				}
			}
		}

		private void PlotDecayMulti_Loaded(object sender, RoutedEventArgs e)
		{
			var butt = sender as RadButton;
			if (butt != null)
			{
				var vm = this.DataContext as IsolationMainVM;
				if (vm != null && vm.EquipmentAttivo != null && vm.Equipments.ContainsKey(vm.EquipmentAttivo.Equipment.Id))
				{
					// The command is assigned directly rather than bound, and the time-plot view
					// model is given this control's method as the way to open the multi-decay
					// window.
					butt.Command = vm.EquipmentAttivo.Reverberation.TimePlot.MultiDecayCommand;
					vm.EquipmentAttivo.Reverberation.TimePlot.OpenMultiDecayWindow = OpenMultiDecayWindow;
					butt.SetBinding(UIElement.VisibilityProperty, new Binding($"Equipments[{vm.EquipmentAttivo.Equipment.Id}].IsReverberationTab") { Converter = new BooleanToVisibility() });
				}
			}
		}

		private ReverbMultiDecayVM? OpenMultiDecayWindow(ReverbTimePlotVM rtp, IAnalisiAttiva analisi, DinamicaSpectreValue detail)
		{
			_log.Log.Debug("Begin");
			ReverbMultiDecayVM? retVal = null;
			try
			{
				// The window is non-modal and owned by the containing window. The Closed handler
				// is attached before Show so the close is always reported. Any exception is logged
				// and the caller gets null.
				var winMulti = new ReverbMultiDecayView(rtp, analisi, detail);
				winMulti.Closed += ReverbMultiDecayView_Closed;
				winMulti.Show(Window.GetWindow(this));
				retVal = winMulti.ViewModel;
			}
			catch (Exception ex)
			{
				_log.Log.Error(ex);
			}
			_log.Log.Debug("End");
			return retVal;
		}

		private void ReverbMultiDecayView_Closed(object sender, Telerik.Windows.Controls.WindowClosedEventArgs e)
		{
			var win = sender as ReverbMultiDecayView;
			if (win != null)
			{
				// The time plot is found through the main view model's active analysis at close
				// time, and it is told to drop this window's view model.
				win.ViewModel?.MainVM.AnalisiAttiva?.Reverberation.TimePlot.CloseMultiDecay(win.ViewModel);
			}
		}
		private void ComboIntegration_Loaded(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as IsolationMainVM;
			if (vm != null && vm.EquipmentAttivo != null && vm.Equipments.ContainsKey(vm.EquipmentAttivo.Equipment.Id))
			{
				var combo = sender as RadComboBox;
				if (combo != null)
				{
					// Same scheme as the measurement combo, but for integration choices and has no
					// visibility binding.
					combo.SetBinding(RadComboBox.ItemsSourceProperty, new Binding($"Equipments[{vm.EquipmentAttivo.Id}].IntegrazioniDisponibili"));
					combo.SetBinding(Selector.SelectedItemProperty, new Binding($"Equipments[{vm.EquipmentAttivo.Id}].Integrazione"));
				}
			}
		}

		private void ComboCorrection_Loaded(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as IsolationMainVM;
			if (vm != null && vm.EquipmentAttivo != null && vm.Equipments.ContainsKey(vm.EquipmentAttivo.Equipment.Id))
			{
				var combo = sender as RadComboBox;
				if (combo != null)
				{
					// Correction choices, bound through the same path scheme.
					combo.SetBinding(RadComboBox.ItemsSourceProperty, new Binding($"Equipments[{vm.EquipmentAttivo.Id}].CorrezioniDisponibili"));
					combo.SetBinding(Selector.SelectedItemProperty, new Binding($"Equipments[{vm.EquipmentAttivo.Id}].Correzione"));
				}
			}
		}

		private void PlotScaleSetting_Loaded(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as IsolationMainVM;
			// Unlike the other handlers, this one does not check that the Equipments dictionary
			// contains the active equipment; it only needs EquipmentAttivo.
			if (vm != null && vm.EquipmentAttivo != null)
			{
				var butt = sender as RadButton;
				if (butt != null)
				{
					butt.Command = vm.EquipmentAttivo.AxisScaleSettingsCommand;
					vm.EquipmentAttivo.AxisSettingsAction = AxisSettingsDlg;
					vm.EquipmentAttivo.AxisSettingsChanged = AxisSettingsChanged;
				}
			}
		}

		private void HelpButton_Loaded(object sender, RoutedEventArgs e)
		{
			var butt = sender as RadButton;
			if (butt != null)
			{
				var vm = this.DataContext as IsolationMainVM;
				if (vm != null && vm.EquipmentAttivo != null && vm.Equipments.ContainsKey(vm.EquipmentAttivo.Equipment.Id))
				{
					butt.Command = vm.ComandiHelp.HelpCommand;
					// The help command receives the active equipment's HelpDetail as its
					// parameter, through a binding fixed at load.
					butt.SetBinding(ButtonBase.CommandParameterProperty, new Binding($"Equipments[{vm.EquipmentAttivo.Equipment.Id}].HelpDetail"));
				}
			}
		}
	}
}
