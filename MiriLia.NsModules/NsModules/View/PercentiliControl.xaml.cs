/*
 * Hosts a Telerik RadGridView of percentiles that works under three DataContext types:
 * MainWindowViewModel, ConfAnalisiStatisticaVM and AppSettingsVM. When the grid loads, its items
 * and selection are bound two-way to the PercentiliVM reachable from that context. Cell validation
 * rejects values outside the open range 0 to 100. After each edit, the matching
 * PercentiliCellEditEndedCommand is executed. The constructor also installs a localization manager
 * that relabels the grid's new-row prompt.
 */
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.View
{
    public partial class PercentiliControl : UserControl
    {
        public PercentiliControl()
        {
            InitializeComponent();
            // LocalizationManager.Manager is static, so this override applies to Telerik controls
            // generally, not only to this grid.
            LocalizationManager.Manager = new PercentiliControlLocalizationManager();
        }

        private BaseLogged _log = new BaseLogged();

        private void PercentiliGrid_CellValidating(object sender, GridViewCellValidatingEventArgs e)
        {
            try
            {
                var value = double.Parse(e.NewValue.ToString());
                // Both bounds are exclusive: 50 passes, while 0 and 100 are marked invalid.
                if (!(0 < value && value < 100))
                {
                    e.IsValid = false;
                }
            }
            catch (Exception ex)
            {
                // A null or non-numeric entry throws in Parse; it is only logged, so this handler
                // leaves IsValid untouched for it.
                _log.Log.Error(ex);
            }
        }

        private void PercentiliGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as RadGridView;
            if (grid != null)
            {
                var main = DataContext as MainWindowViewModel;
                if (main != null && main.VistaAttiva2 != null)
                {
                    // The binding path indexes Plots by the active view's Id; for example, Id 3
                    // yields Plots[3].PercentiliVM.Percentili.
                    var id = main.VistaAttiva2.Id;
                    grid.SetBinding(DataControl.ItemsSourceProperty, new Binding($"Plots[{id}].PercentiliVM.Percentili") { Mode = System.Windows.Data.BindingMode.TwoWay });
                    grid.SetBinding(DataControl.SelectedItemProperty, new Binding($"Plots[{id}].PercentiliVM.PercentileSelected") { Mode = System.Windows.Data.BindingMode.TwoWay });
                }
                if (DataContext is ConfAnalisiStatisticaVM || DataContext is AppSettingsVM)
                {
                    // AppSettingsVM keeps its PercentiliVM under Internal, so its path gets that
                    // prefix, while ConfAnalisiStatisticaVM exposes PercentiliVM directly.
                    var internalProperty = DataContext is AppSettingsVM ? "Internal." : string.Empty;
                    grid.SetBinding(DataControl.ItemsSourceProperty, new Binding($"{internalProperty}PercentiliVM.Percentili") { Mode = System.Windows.Data.BindingMode.TwoWay });
                    grid.SetBinding(DataControl.SelectedItemProperty, new Binding($"{internalProperty}PercentiliVM.PercentileSelected") { Mode = System.Windows.Data.BindingMode.TwoWay });
                }
            }
        }

        private void PercentiliGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            var vm = DataContext as MainWindowViewModel;
            if (vm != null && vm.Plot != null)
            {
                // In the main window, the command receives the edited row object.
                var selectedPerc = e.Cell.DataContext;
                vm.Plot.PercentiliVM.PercentiliCellEditEndedCommand.Execute(selectedPerc);
            }

            var appSettingsVM = DataContext as AppSettingsVM;
            if (appSettingsVM != null)
            {
                // Plain AppSettingsVM passes null; only the ProjectSettingsVM subtype forwards the
                // edited row.
                object selectedPerc = null;
                if (appSettingsVM is ProjectSettingsVM)
                {
                    selectedPerc = e.Cell.DataContext;
                }
                appSettingsVM.Internal.PercentiliVM.PercentiliCellEditEndedCommand.Execute(selectedPerc);
            }

            var co = DataContext as ConfAnalisiStatisticaVM;
            if (co != null)
            {
                // The statistics configuration always passes null rather than the edited row.
                co.PercentiliVM.PercentiliCellEditEndedCommand.Execute(null);
            }
        }
    }

    public class PercentiliControlLocalizationManager : LocalizationManager
    {
        public override string GetStringOverride(string key)
        {
            var result = base.GetStringOverride(key);
            // Only this key is replaced with the localized text; every other key keeps the base
            // lookup result.
            if (key == "GridViewAlwaysVisibleNewRow")
            {
                result = Utility.LoadString("AddNewPercentileInGrid");
            }

            return result;
        }
    }
}
