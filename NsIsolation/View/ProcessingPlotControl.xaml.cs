/*
 * Hosts two ScottPlot views for one measurement: a main time-history plot and a map plot. When the
 * data context becomes an IsolationMainVM, the control hands the view model delegates for
 * alignment checks, slice moves, map reset and mask search, and these delegates act on the main
 * plot. Each plot is created in its own Loaded handler, and only once. SetMap links the two plots
 * and needs both of them, so it is called from both handlers and does its work on whichever load
 * comes second. Loading the main plot also shows the measurement, binds the arrow buttons,
 * highlights masked sources and subscribes to cursor repositioning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using MiriLia.Modules.Plotter;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.View;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System.Linq.Expressions;
using AxisSettingsVM = MiriLia.NsModules.ViewModel.AxisSettingsVM;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for ProcessingPlotControl.xaml
    /// </summary>
    public partial class ProcessingPlotControl : UserControl, MiriLia.NsModules.NsIsolation.ViewModel.IPlotProcessingControl
    {
        /// <summary>
        /// Derived from MisuraView, so it stays null until MisuraView is set; both Loaded handlers
        /// skip creating a plot while it is null.
        /// </summary>
        private MiriLia.NsModules.Model.Misura? Misura => this.MisuraView?.Misura;
        /// <summary>
        /// Passed to TimeHistory when the measurement trace is first drawn in ShowMeasurement.
        /// </summary>
        public System.Collections.Generic.List<MiriLia.NsModules.Db.Cursor> Cursors { get; set; } = new System.Collections.Generic.List<MiriLia.NsModules.Db.Cursor>();

        private MiriLia.NsUtility.BaseLogged _log = new();

        #region Ctor
        public ProcessingPlotControl()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Created once in WpfPlot_Loaded and null before that, which is why every handler and
        /// delegate below checks it for null.
        /// </summary>
        private IsolationPlotMisura? _plot;
        /// <summary>
        /// Created once in MapPlot_Loaded; SetMap needs it together with _plot.
        /// </summary>
        private IsolationPlotMap? _plotMap;
        public MiriLia.NsModules.NsIsolation.Model.NsMisuraView? MisuraView { get; set; }

        public void LoadLayout()
        {
        }

        public void SaveLayout()
        {
        }

        /// <summary>
        /// First tries to toggle an existing trace. If the toggle returns the default colour and
        /// show is true, the trace is drawn with TimeHistory, its colour is copied to the view when
        /// one is returned, and the view is marked checked. Nothing happens without an
        /// IsolationMainVM context and a created plot. Exceptions are logged and not rethrown.
        /// </summary>
        public void ShowMeasurement(MiriLia.NsModules.NsIsolation.Model.NsMisuraView misura, bool show = true)
        {
            _log.Log.Debug("Begin");
            try
            {
                var mainVM = this.DataContext as IsolationMainVM;

                if (mainVM != null && misura != null && _plot != null)
                {
                    var color = _plot.ShowHideTimeHistory(misura.Id, show);
                    if (color == default && show)
                    {
                        // The first element of the returned tuple is discarded; only the colour is
                        // used.
                        var (_, color0) = _plot.TimeHistory(
                                misura.Misura.MainTimeHistory,
                                misura.Id,
                                misura.Misura.Metadata.CloudLabel,
                                this.Cursors,
                                misura.Misura.Metadata.period);
                        if (color0 != null)
                        {
                            misura.Color = color0.Value;
                        }
                        misura.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }
            _log.Log.Debug("End");

        }

        /// <summary>
        /// Returns an empty string while no measurement is set; otherwise the id comes from
        /// ProcessingTabVM.GetPlotId.
        /// </summary>
        public string GetPlotId()
        {
            if (this.Misura == null) 
                return string.Empty;
            else
                return MiriLia.NsModules.NsIsolation.ViewModel.ProcessingTabVM.GetPlotId(this.Misura);
        }

        /// <summary>
        /// Looks the arrow buttons up by name inside the pane's content, which can be a different
        /// ProcessingPlotControl instance than this one. It gives both buttons the same
        /// SliceMoveCommand. If any cast or lookup fails, it silently does nothing.
        /// </summary>
        private void EnableFreccioni(object objTab)
        {
            _log.Log.Debug("Begin");
            if (objTab is RadPane pane)
            {
                var mainVM = DataContext as IsolationMainVM;
                if (mainVM != null)
                {
                    var plotControl = pane.Content as ProcessingPlotControl;
                    if (plotControl != null)
                    {
                        var freccioneLeft = plotControl.FindName("FreccioneLeft") as RadPathButton;
                        var freccioneRight = plotControl.FindName("FreccioneRight") as RadPathButton;
                        if (freccioneLeft != null && freccioneRight != null)
                        {
                            freccioneLeft.Command = mainVM.Plot?.SliceMoveCommand;
                            freccioneRight.Command = mainVM.Plot?.SliceMoveCommand;
                        }
                    }
                }
            }
            _log.Log.Debug("End");
        }

        /// <summary>
        /// Shows the axis dialog modally, owned by this control's window. It returns the dialog's
        /// view model only when ShowDialog returns true. SaveSettings runs whether the dialog was
        /// accepted or cancelled.
        /// </summary>
        private AxisSettingsVM? AxisSettingsDlg(MainWindowViewModel mainVM, SetAxisScaleParameter parameter)
        {
            AxisSettingsVM? axisSettingsVM = null;
            var view = new MiriLia.NsModules.View.AxisSettingsView(mainVM, parameter);
            if (view.ShowDialog(Window.GetWindow(this), null) == true)
            {
                axisSettingsVM = view.ViewModel;
            }
            view?.ViewModel?.SaveSettings();

            return axisSettingsVM;
        }
        /// <summary>
        /// The _plot == null check makes the setup run only on the first Loaded event that has a
        /// measurement; later Loaded events do not recreate the plot or subscribe again.
        /// </summary>
        private void WpfPlot_Loaded(object sender, RoutedEventArgs e)
        {
            _log.Log.Debug("Begin");
            try
            {
                var mainVM = this.DataContext as IsolationMainVM;
                if (mainVM != null && mainVM.Plot != null)
                {
                    ScottPlot.WpfPlot? plot = sender as ScottPlot.WpfPlot;
                    if (plot != null && MisuraView != null && Misura != null && this._plot == null)
                    {
                        this._plot = new IsolationPlotMisura(plot, mainVM, "");
                        // Registered on the plot view model before SetMap and ShowMeasurement, so
                        // the view model's commands already reach this plot.
                        mainVM.Plot.ScottPlott = this._plot;

                        // Does nothing if the map plot has not loaded yet; MapPlot_Loaded then
                        // completes the link.
                        SetMap();

                        ShowMeasurement(this.MisuraView);

                        var pane = DockingLogicalTreeHelper.GetParentPane(this);
                        if (pane != null)
                        {
                            EnableFreccioni(pane);
                        }

                        if (mainVM?.CurrentProject != null && _plot != null)
                        {
                            // Only sources flagged Maschera are highlighted on the new plot.
                            var mask = mainVM.CurrentProject.Sorgenti.Where(mk => mk.Maschera);
                            foreach (NsSorgente temp in mask)
                            {
                                _plot.HilightTimeHistory(temp, true, false, true);
                            }
                        }

                        if(mainVM!=null)
                        {
                            // Because of the guard above, this subscription is made at most once
                            // per control.
                            mainVM.TabCursori.ComandiCursori.RiposizionaCursoreAction += RiposizionaCursore;
                        }
                   }
                }

            }
            catch(Exception ex)
            {
                _log.Log.Error(ex);
            }
            _log.Log.Debug("End");
        }
        /// <summary>
        /// Forwards only the cursor's Id to the plot; the remaining arguments are fixed.
        /// </summary>
        private void RiposizionaCursore(CursorBase c)
        {
            this._plot?.PosizonaCursore(c.Id, -1, true, "", true, true, null);
        }
        /// <summary>
        /// Runs only when both plots exist, a measurement is set and the map is not yet drawn
        /// (Disegnato false). It links the map to the main plot, draws the measurement on the map
        /// and registers the main plot under the measurement id.
        /// </summary>
        private void SetMap()
        {
            if(_plot != null && _plotMap != null && Misura != null && !_plotMap.Disegnato)
            {
                _plot.PlotMap = _plotMap;
                 _plotMap.TimeHistory(this.Misura.MainTimeHistory, this.Misura.Id, this.Misura.Metadata.period);

                // The ContainsKey check keeps the same measurement id from being added twice when
                // SetMap runs again.
                if (!_plotMap.Detail.ContainsKey(Misura.Id))
                {
                    _plotMap.Detail.Add(Misura.Id, _plot);
                }
            }
        }

        /// <summary>
        /// Mirrors WpfPlot_Loaded for the map. The _plotMap == null check limits creation to one
        /// time, and SetMap finishes the link if the main plot already exists.
        /// </summary>
        private void MapPlot_Loaded(object sender, RoutedEventArgs e)
        {
            _log.Log.Debug("Begin");
            try
            {
                var mainVM = this.DataContext as IsolationMainVM;
                if (mainVM != null)
                {
                    ScottPlot.WpfPlot? plot = sender as ScottPlot.WpfPlot;
                    if (plot != null && Misura != null && this._plotMap == null)
                    {
                        this._plotMap = new IsolationPlotMap(plot, mainVM); ;
                        SetMap();
                    }
                }

            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }
            _log.Log.Debug("End");
        }

        #region Slot

        private void ButtonEsportaBitmap_Click(object sender, RoutedEventArgs e)
        {
        }
        private void Freccione_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void WpfPlot_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        private void _wpfPlot_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
        private void WpfPlot_AxesChanged(object sender, RoutedEventArgs e)
        {
        }
        private void RadDocking_ToolWindowCreated(object? sender, Telerik.Windows.Controls.Docking.ElementCreatedEventArgs e)
        {
        }
        private void RadDocking_PaneStateChange(object? sender, Telerik.Windows.RadRoutedEventArgs e)
        {
        }
        private void MapToolbarControl_RangeViewButton_CheckedEvent(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Wires the view model's plot delegates to this control's main plot. Because the lambdas
        /// read _plot when they are called, they work even though _plot is created later.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var mainVM = this.DataContext as IsolationMainVM;

            if (mainVM != null && mainVM.Plot != null)
            {
                // Example: with next = true and the plot not aligned right, this returns true;
                // with next = false and the plot aligned left, it returns false. It always returns
                // false while _plot is null.
                mainVM.Plot.IsAlignToBorder =
                    (bool next) => { return (_plot != null) && ((next && !_plot.IsAlignToRight) || (!next && !_plot.IsAlignToLeft)); };

                mainVM.Plot.SliceMoveLeft = (TimeSpan sliceSize) => { this._plot?.SliceMoveLeft(sliceSize); };
                mainVM.Plot.SliceMoveRight = (TimeSpan sliceSize) => { this._plot?.SliceMoveRight(sliceSize); };

                var resetButton = FindName("ResetButton") as RadButton;
                if(resetButton != null)
                {
                    resetButton.Command = mainVM.Plot.ResetCommand;
                }
                mainVM.Plot.PlotMapResetEvent += Plot_PlotMapResetEvent;

                // Plain assignment, so this control's Maschera replaces any earlier search action.
                mainVM.ComandiSorgenti.RicercaSorgentiAction = Maschera;


            }


        }

        /// <summary>
        /// Adds a mask through the plot view model, highlights it on the plot and applies it to the
        /// processing tab's spectra. The selection rectangle is cleared even when no mask was
        /// returned, as long as the plot exists and mainVM is an IsolationMainVM.
        /// </summary>
        private void Maschera(MainWindowViewModel mainVM, bool parametriDiRicerca, bool viewThreshold, IList<double> bands, Intervallo<double> rangeValori, bool ricercaEventi)
        {
            _log.Log.Debug("Begin");
            try
            {
                var mask=mainVM.Plot?.AddMask();
                if (this._plot != null)
                {
                    var mainVMIsolation=mainVM as IsolationMainVM;
                    if (mainVMIsolation!=null)
                    {
                        if (mask != null)
                        {
                            _plot.HilightTimeHistory(mask, false, false, true);
                            mainVMIsolation.ProcessingTab.MaskSpectrals(mask);
                        }

                        _plot.ClearSelectionRect();
                    }

                }
            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }
            _log.Log.Debug("End");

        }

        /// <summary>
        /// Resets the map linked to the main plot by SetMap; does nothing while _plot is null.
        /// </summary>
        private void Plot_PlotMapResetEvent()
        {
            this._plot?.PlotMap.Reset();
        }

        /// <summary>
        /// Runs on every menu opening, so menu state follows the current mouse position. It also
        /// rebinds the axis command and its two callbacks each time.
        /// </summary>
        private void RadContextMenu_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            var radContextMenu = sender as RadContextMenu;
            if (radContextMenu != null)
            {
                var mainVM = this.DataContext as IsolationMainVM;
                if (mainVM != null)
                {
                    var plotVM = mainVM.Plot as IsolationPlotVM;
                    if (plotVM != null)
                    {
                        // A null or empty result means the mouse is not over a mask; in that case
                        // RemoveMask is disabled and keeps its previous command.
                        var posizionMask = this._plot?.MouseOnMask();
                        foreach (var item in radContextMenu.Items)
                        {
                            var radMenuItem = item as RadMenuItem;
                            if (radMenuItem != null)
                            {
                                if (radMenuItem.Name == "RemoveMask")
                                {
                                    if (!String.IsNullOrEmpty(posizionMask))
                                    {
                                        radMenuItem.IsEnabled = true;
                                        // The mask identifier becomes the command parameter, so
                                        // the view model knows which mask to remove.
                                        radMenuItem.Command = plotVM.RemoveMaskCommand;
                                        radMenuItem.CommandParameter = posizionMask;
                                    }
                                    else
                                    {
                                        radMenuItem.IsEnabled = false;
                                    }
                                }
                                if (radMenuItem.Name == "MISetAxisScale")
                                {
                                    radMenuItem.Command = plotVM.SetAxingScaleCommand;
                                    plotVM.AxisSettings = AxisSettingsDlg;
                                    plotVM.SetAxis = SetAxisScale;
                                }

                            }
                        }
                    }
                }
            } 
        }

        /// <summary>
        /// Returns false while the main plot has not been created; otherwise returns the plot's own
        /// result.
        /// </summary>
        private bool SetAxisScale(AxisSettingsVM vM)
        {
            return this._plot?.SetAxis(vM) ?? false;
        }
        #endregion
    }
}
