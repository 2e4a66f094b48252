/*
 * Lets the time-history view model draw on a ScottPlot control through an IsolationPlotMisura.
 * When the DataContext changes, the drawing, show/hide and cursor methods are handed to the active
 * equipment's view models as delegates. The plot wrapper is only created when the WpfPlot loads,
 * and until then each of these delegates does nothing. The list of displayed measurements is bound
 * to the same equipment, and double-clicking a checked entry asks the view model for that
 * parameter's maximum.
 */
using MiriLia.Models.Analysis;
using MiriLia.Modules.Plotter;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.EquipmentLevels;
using MiriLia.NsModules.View;
using MiriLia.NsModules.ViewModel;
using ScottPlot;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using FloatingPointRectangle = MiriLia.Plotter.FloatingPointRectangle;

namespace MiriLia.NsModules.NsIsolation.View.EquipmentLevels
{
    /// <summary>
    /// Logica di interazione per EquipmentLevelsTimeHistoryControl.xaml
    /// </summary>
    public partial class EquipmentLevelsTimeHistoryControl : UserControl
    {
        public EquipmentLevelsTimeHistoryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null until PlotTimeHistory_Loaded runs, which is why every use goes through the
        /// null-conditional operator.
        /// </summary>
        IsolationPlotMisura _plotMisura;

        /// <summary>
        /// Returns true in every case, including when the measurement has no main time history or
        /// the plot is not loaded yet.
        /// </summary>
        private bool DisplayTimeHistory(Misura misura, bool clear, IEnumerable<NsCursor> cursori)
        {

            if (misura.MainTimeHistory != null)
            {
                // With clear set, existing signals are removed before the new trace is added, and
                // the flag is also passed on to TimeHistory.
                if (clear)
                {
                    _plotMisura?.Signals.Clear();

                }

                (int colorIndex, System.Drawing.Color? colore)? colore = _plotMisura?.TimeHistory(misura.MainTimeHistory, misura.Id, misura.Metadata.CloudLabel, cursori.Select(c => c.Internal as Db.Cursor).ToList(), misura.Metadata.period, Db.UnitàDiMisura.SPL, clear);
                // The tuple is null when the plot is not loaded; a colour chosen by the plot, when
                // present, is copied to the measurement. Cursors whose Internal is not a Db.Cursor
                // are passed as null entries.
                if (colore != null)
                {
                    if (colore.Value.colore != null)
                        misura.Color = colore.Value.colore.Value;
                }
            }

            return true;
        }

        private void ShowTimeHistory(Misura misura, bool show)
        {
            _plotMisura?.ShowHideTimeHistory(misura.Id, show);
        }

        private void PosizionaCursore(NsCursor cursor,bool drag)
        {
            // The cursor time is passed as an OLE Automation date, a double counting days.
            _plotMisura?.PosizonaCursore(cursor.Id, cursor.PositionXDT.ToOADate(), true, "",drag);
        }
        private void PlotTimeHistory_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is WpfPlot src)
            {
                var NavMain = DataContext as AnalisiNavigationItem;
                if (NavMain != null)
                {
                    _plotMisura = new IsolationPlotMisura(src, NavMain.MainVM);
                }
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var NavMain = DataContext as AnalisiNavigationItem;
            if (NavMain != null && NavMain.MainVM.EquipmentAttivo != null)
            {
                // Delegates are installed only on the equipment that is active at the moment the
                // DataContext changes.
                NavMain.MainVM.EquipmentAttivo.Levels.TimeHistory.DisplayTimeHistory = DisplayTimeHistory;
                NavMain.MainVM.EquipmentAttivo.Levels.TimeHistory.ShowTimeHistory = ShowTimeHistory;
                NavMain.MainVM.TabCursori.SetCursorValue = PosizionaCursore;
            }

        }

        private void ComboMisre_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ListParameters_Loaded(object sender, RoutedEventArgs e)
        {
            var NavMain = DataContext as AnalisiNavigationItem;
            if (NavMain != null)
            {
                if (NavMain.MainVM.EquipmentAttivo != null)
                {
                    var list = sender as RadListBox;
                    if (list != null)
                    {
                        // The path is relative to the DataContext and fixed to the Id of the
                        // equipment active at load time.
                        list.SetBinding(RadListBox.ItemsSourceProperty, new System.Windows.Data.Binding($"MainVM.Equipments[{NavMain.MainVM.EquipmentAttivo.Id}].Levels.TimeHistory.MisureVisualizzate"));
                    }
                }
            }
        }

        private void ListParameters_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var NavMain = DataContext as AnalisiNavigationItem;
            if (NavMain != null)
            {
                if (NavMain.MainVM.EquipmentAttivo != null)
                {
                    var list = sender as RadListBox;
                    if (list != null)
                    {
                        var misura = list.SelectedItem as NsMisuraviewWithColor;
                        if (misura != null)
                        {
                            // Unchecked entries are ignored; a null Misura passes a null Id on to
                            // FindMaxForParameter.
                            if (misura.IsChecked)
                                NavMain.MainVM.EquipmentAttivo.Levels.TimeHistory.FindMaxForParameter(misura.Misura?.Id);
                        }
                    }
                }
            }
        }
    }
}
