/*
 * Connects a spectral heat-map plot and a sources strip to the main window view model. Loaded
 * handlers find the active view's entry in the view model's Plots dictionary by the view's Id,
 * bind toolbar controls and plot width to it, and give its view model delegates that open the
 * filter, tonal search, ISO tonal search and tonal display windows. When the sources strip loads,
 * the view model gets callbacks to redraw sources and to follow axis changes. Both callbacks use
 * the _sorgentiControl field captured at that moment. Size changes send the width back to the view
 * model, and the export button copies the heat map to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MiriLia.NsEnvironment;
using Microsoft.Win32;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;
using MiriLia.NsModules.Converter;
using System.Drawing;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsEnvironment.View;
using CursorType = MiriLia.NsModules.Db.CursorType;

namespace MiriLia.NsModules.View
{ 
    /// <summary>
    /// Interaction logic for SpectralColorMapControl.xaml
    /// </summary>
    public partial class SpectralColorMapControl : UserControl
    {

        #region private key members
        /// <summary>
        /// Read from DataContext on every access; it is null whenever DataContext is not a
        /// MainWindowViewModel, which is why every handler uses null-conditional checks.
        /// </summary>
        private MainWindowViewModel _mainVM => DataContext as MainWindowViewModel;
        private BaseLogged _log = new BaseLogged();
        /// <summary>
        /// Assigned only in PlotSorgentiControl_Loaded, so AxisChanged and DrawSorgenti depend on
        /// that handler having run first.
        /// </summary>
        PlotSorgentiControl _sorgentiControl;
        #endregion

        #region public ctor
        public SpectralColorMapControl()
        {
            InitializeComponent();
        }
        #endregion

        #region private key methods

        /// <summary>
        /// Shows the configuration dialog modally with filters on and minima off. It returns the
        /// dialog's view model only when ShowDialog returns true; on cancel or close it returns
        /// null.
        /// </summary>
        private ConfRicercaTonaliVM FiltriSonogrammaDialog(string sorgenteId)
        {
            var vmRes = null as ConfRicercaTonaliVM;
            //Sonogramma dei minimi mobile
            var view = new ConfRicercaTonaliView(_mainVM, true, false, sorgenteId);
            if (view.ShowDialog(Window.GetWindow(this), null) == true)
            {
                vmRes = view.ViewModel;
            }
            return vmRes;
        }

        /// <summary>
        /// Shows the window without blocking and returns it, so the caller keeps a handle it can
        /// close later.
        /// </summary>
        private ICloseableWindow VisualizzaTonaliDialog(List<SingolaTonale> tonali, MiriLia.NsModules.Db.Sorgente sorgente)
        {
            var view = new TonaliView(_mainVM, tonali, sorgente);
            view.Show(Window.GetWindow(this));
            return view;
        }

        /// <summary>
        /// Copies only the X limits to the sources plot, keeping the sources strip aligned in time
        /// with the heat map while its Y axis stays independent. Failures are logged and not
        /// rethrown.
        /// </summary>
        private void AxisChanged(double xMin, double xMax, double yMin, double yMax)
        {
            try
            {
                _sorgentiControl.PlotSorgenti.Plot.SetAxisLimitsX(xMin, xMax);
                _sorgentiControl.PlotSorgenti.Render();
            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }
        }

        private void DrawSorgenti(Dictionary<string, NsSorgente> sorgenti, IntervalloDateTime span, bool withClear)
        {
            // Draws with the active view's time interval and always clears first.
            _sorgentiControl.DrawSorgenti(sorgenti, _mainVM?.VistaAttiva?.IntervalloTempo, true);
        }

        /// <summary>
        /// Pushes the new width into the view model as an int, so 812.6 becomes 812. The profile
        /// plotter then re-matches its layout to follow it.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_mainVM?.Plot?.SpectralColorMapVM != null)
            {
                _mainVM.Plot.SpectralColorMapVM.PlotWidth = (int)e.NewSize.Width;
                if (_mainVM?.Plot?.SpectralProfileVM?.ScottPlott != null)
                {
                    ((IPlotterProfile)_mainVM.Plot.SpectralProfileVM.ScottPlott).MatchLayout();
                }
            }
        }

        private void PlotSorgentiControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Both the results tab and an active view must exist before any wiring happens.
            // Otherwise the sources control stays unset.
            if (_mainVM?.TabRisultati != null && _mainVM?.VistaAttiva != null)
            {
                if (_mainVM?.Plot?.SpectralColorMapVM != null)
                { 
                    _mainVM.TabRisultati.RefreshViste();
                    _mainVM.ComandiSorgenti.DrawSorgentiAction = DrawSorgenti;
                    _mainVM.Plot.SpectralColorMapVM.AxisChangedAction = AxisChanged;
                    _mainVM.LoadSorgentiAssociate();
                    _sorgentiControl = (PlotSorgentiControl)sender;
                    // Tag must hold a ScottPlott; any other non-null value throws
                    // InvalidCastException.
                    _sorgentiControl.Owner = (ScottPlott)Tag;
                }
            }
        }

        /// <summary>
        /// Runs only when the active view has at least one associated measurement.
        /// </summary>
        private void PlotSpectralHeatMap_Loaded(object sender, RoutedEventArgs e)
        {
            if (_mainVM?.VistaAttiva != null && _mainVM?.VistaAttiva.FirstMisuraAssociata != null)
            { 
                var id = _mainVM.VistaAttiva.Id;
                if (sender is ScottPlot.WpfPlot wpfPlot)
                {
                    if (_mainVM.Plots.ContainsKey(id))
                    {
                        var plot = _mainVM.Plots[id];
                        // The path indexes Plots by the view id and has no Source, so it resolves
                        // against the inherited DataContext.
                        wpfPlot.SetBinding(FrameworkElement.WidthProperty, new Binding("Plots[" + id + "].SpectralColorMapVM.PlotWidth"));
                        //Sonogramma dei minimi filtrato o mobile
                        if (_mainVM.Plots[id].SpectralColorMapVM.ConfiguraFiltriSonogramma == null)
                        {
                            _mainVM.Plots[id].SpectralColorMapVM.ConfiguraFiltriSonogramma += FiltriSonogrammaDialog;
                        }

                        if (_mainVM.Plots[id].SpectralColorMapVM.VisualizzaTonaliFunc == null)
                        {
                            _mainVM.Plots[id].SpectralColorMapVM.VisualizzaTonaliFunc += VisualizzaTonaliDialog;
                        }

                        if (_mainVM.Plots[id].SpectralColorMapVM.RicercaTonaliAction == null)
                        {
                            _mainVM.Plots[id].SpectralColorMapVM.RicercaTonaliAction += RicercaTonaliDialog;
                        }
                        if (_mainVM.VistaAttiva.IsMinimalSpectre)
                        {
                            plot.SpectralColorMapVM.SonogrammaDeiMinimiShown(_mainVM.VistaAttiva.FirstMisuraAssociata);
                        }
                        // Plain assignment replaces any earlier delegate, so repeated loads leave
                        // exactly one.
                        _mainVM.Plots[id].SpectralColorMapVM.RicercaTonaliIso1996_2_2017VMAction = RicercaTonaliIso1996_2_2017VMDlg;
                    }
                }

                // Set even when the sender is not a WpfPlot or the view has no Plots entry.
                _mainVM.TabCursori.SetCursorValue = SetCursorPosition;
            }
        }

        /// <summary>
        /// Modal like the other configuration dialogs: it returns the dialog's view model on
        /// confirmation, otherwise null.
        /// </summary>
        private ConfRicercaTonaliIso1996_2_2017VM RicercaTonaliIso1996_2_2017VMDlg(MainWindowViewModel mainVM, RicercaTonaliSurveyParameters pars)
        {
            var vmRes = null as ConfRicercaTonaliIso1996_2_2017VM;
            var view = new MiriLia.NsEnvironment.View.ConfRicercaTonaliIso1996_2_2017View(pars, mainVM);
            if (view.ShowDialog(Window.GetWindow(this), null) == true)
            {
                vmRes = view.ViewModel;
            }
            return vmRes;
        }


        private void SetCursorPosition(NsCursor cursor, bool drag)
        {
            if (_mainVM?.Plot?.SpectralColorMapVM?.ScottPlott != null)
            {
                // Triangular spectral cursors are placed by their date-time converted with
                // ToOADate, a day-based double. All other cursor types use their internal Y
                // position.
                if (cursor.Type == CursorType.SpectralTriangular)
                {
                    _mainVM.Plot.SpectralColorMapVM.ScottPlott.CursorAlign(cursor.Id, cursor.Type, cursor.PositionXDT.ToOADate(), true);

                }
                else
                {
                    _mainVM.Plot.SpectralColorMapVM.ScottPlott.CursorAlign(cursor.Id, cursor.Type, cursor.Internal.PositionY, true);
                }
            }
        }




        /// <summary>
        /// If both flags are false, no dialog is shown and null is returned.
        /// </summary>
        private ConfRicercaTonaliVM RicercaTonaliDialog(bool showFilters, bool showMinimi, MainWindowViewModel mainVM, string sorgenteId)
        {
            ConfRicercaTonaliVM? vmRes = null;
            if (showFilters || showMinimi)
            {
                var view = new ConfRicercaTonaliView(mainVM, showFilters, showMinimi, sorgenteId);
                if (view.ShowDialog(Window.GetWindow(this), null) == true)
                {
                    vmRes = view.ViewModel;
                }
            }
            return vmRes;
        }


        private void ComboTipoMisura_Loaded(object sender, RoutedEventArgs e)
        {
            if (_mainVM?.VistaAttiva != null)
            {
                var id = _mainVM.VistaAttiva.Id;
                if (sender is RadComboBox comboBox)
                {
                    if (_mainVM.Plots.ContainsKey(id))
                    {
                        // Two-way, so a user's choice writes back to SelectedTipoMisura.
                        comboBox.SetBinding(Selector.SelectedItemProperty, new Binding("Plots[" + id + "].SpectralColorMapVM.SelectedTipoMisura") { Mode = BindingMode.TwoWay });
                        comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Plots[" + id + "].SpectralColorMapVM.TipoMisureDisponibili"));                        
                        // Visibility is driven by the same list through a converter, so the combo
                        // reacts to changes in the available measure types.
                        comboBox.SetBinding(FrameworkElement.VisibilityProperty, new Binding("Plots[" + id + "].SpectralColorMapVM.TipoMisureDisponibili") { Converter = new TipoMisureDisponibiliToVisibility() });
                    }
                }
            }
        }

        private void ButtonFiltraSonogramma_Loaded(object sender, RoutedEventArgs e)
        {
            if (_mainVM?.VistaAttiva != null)
            {
                var id = _mainVM.VistaAttiva.Id;
                if (sender is RadButton radButton)
                {
                    if (_mainVM.Plots.ContainsKey(id))
                    {
                        var plot = _mainVM.Plots[id];
                        // The command is copied rather than bound. If the view model later
                        // replaces FiltraSonogrammaCommand, the button keeps the old instance.
                        radButton.Command = plot.SpectralColorMapVM.FiltraSonogrammaCommand;
                    }
                }
            }
        }

        private void ButtonLinktoSpectralView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_mainVM?.VistaAttiva != null)
            {
                var id = _mainVM.VistaAttiva.Id;
                if (sender is RadToggleButton radToggleButton)
                {
                    if (_mainVM.Plots.ContainsKey(id))
                    {
                        // Two-way, so toggling the button updates LinkToHistogramEProfilo, and
                        // changes in the view model update the button.
                        radToggleButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Plots[" + id + "].SpectralColorMapVM.LinkToHistogramEProfilo") { Mode = BindingMode.TwoWay });
                    }
                }
            }
        }

        private void ToolbarSetAxisScale_Loaded(object sender, RoutedEventArgs e)
        {
            if (_mainVM?.VistaAttiva != null)
            {
                var id = _mainVM.VistaAttiva.Id;
                if (sender is RadButton radButton)
                {
                    if (_mainVM.Plots.ContainsKey(id))
                    {
                        var plot = _mainVM.Plots[id];
                        // Copied once at load, like the filter button, so it does not follow later
                        // replacement of the command.
                        radButton.Command = plot.SpectralColorMapVM.SetAxisScaleCommand;
                    }
                }
            }
        }

        private void ButtonEsportaBitmap_Click(object sender, RoutedEventArgs e)
        {
            Bitmap theBitmap = this.PlotSpectralHeatMap.Plot.GetBitmap(false, 1);

            // The clipboard is written even when no view model is present. Only the notification
            // below depends on _mainVM.
            Clipboard.SetData(DataFormats.Bitmap, theBitmap);
            // The notification text comes from the localized resources and stays up for a duration
            // of 10.
            _mainVM?.ShowInfo(ResourceDictionaries.Utility.LoadString("ImageInClipboardNotify"), duration: 10);
        }
        #endregion
    }
}
