/*
 * Shows the spectral views of one measurement: a heat map, a time-history profile and a histogram,
 * each tied to the IsolationMainVM found in DataContext. The heat map is built once, by whichever
 * comes first of setting Misura or the heat map plot loading. The profile in the time-history
 * control is built on that heat map, so that control's Loaded handler does nothing until the heat
 * map exists. The histogram is built once when its control loads while a measurement is set. The
 * docking layout is saved to the Configurator, and restored just before the heat map is first
 * drawn.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.ViewModel;
using MiriLia.NsModules.View;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using Telerik.Windows.Controls;
using Telerik.Windows;
using Point = System.Windows.Point;

namespace MiriLia.NsModules.NsIsolation.View;

using System;

/// <summary>
/// Logica di interazione per ProcessingPlotSpectralControl.xaml
/// </summary>
public partial class ProcessingPlotSpectralControl : UserControl, IPlotProcessingControl
{
    private MainPlotControl _mainPlot = new MainPlotControl();
    /// <summary>
    /// Null until DisplayColorMap succeeds; it then blocks a second build and lets
    /// SpectralTimeHistoryControl_Loaded go ahead.
    /// </summary>
    private IsolationSpectralHeatMap? _spectralHeatMap;
    /// <summary>
    /// Null until the histogram is built; while it stays null, every Loaded event of the histogram
    /// control tries again.
    /// </summary>
    private IsolationSpectralHistogram? _spectralHistogram;
    /// <summary>
    /// Taken from vm.Plot, not created here; the heat map is registered on it.
    /// </summary>
    private SpectralColorMapVM _spectralColorMapVM;
    private SpectralTimeHistoryControl? _spectralThControl;
    private Misura? _misura;

    BaseLogged _log = new BaseLogged();

    public ProcessingPlotSpectralControl()
    {
        InitializeComponent();
        // The histogram's own view model (SpectralHistogramControl_Loaded gives it the MainVM).
        SpectralHistogramControl1.DataContext = new SpectralHistogramVM(null, ModulesEnum.nsiso_processing);
    }

    /// <summary>
    /// The setter redraws only if a ScottPlot WpfPlot is already in the visual tree, taking the
    /// first one found; otherwise PlotSpectralHeatMap_Loaded draws later.
    /// </summary>
    public Misura? Misura
    {
        get => _misura;
        set
        {
            _misura = value;
            var plot = this.ChildrenOfType<ScottPlot.WpfPlot>().FirstOrDefault();
            if (plot != null)
            {
                DisplayColorMap(plot);
            }
        }
    }

    public string GetPlotId()
    {
        // Empty string while no measurement is set, otherwise the id that ProcessingTabVM derives
        // from the measurement.
        return Misura == null ? string.Empty : ProcessingTabVM.GetPlotId(Misura);
    }

    /// <summary>
    /// Draws only when the metadata is an OctaveMeasureDoc, the view model has its cursor tab,
    /// project and plot, and no heat map exists yet, so a later change of Misura does not rebuild
    /// it.
    /// </summary>
    void DisplayColorMap(ScottPlot.WpfPlot plot)
    {
        if (plot != null)
        {
            var octaveMeasure = Misura?.Metadata as OctaveMeasureDoc;
            if (octaveMeasure != null)
            {
                if (DataContext is IsolationMainVM vm && vm.IsolationCursoriTab != null &&
                    vm.CurrentProject != null && _spectralHeatMap == null && vm.Plot != null)
                {
                    // The saved docking layout is applied before the first drawing.
                    LoadLayout();
                    vm.VistaAttivaType = TreeViewItemType.Spectral;
                    _spectralColorMapVM = vm.Plot.SpectralColorMapVM;

                    // Inizializzazione del plot per la spettrogramma.
                    _spectralHeatMap =
                        new IsolationSpectralHeatMap(plot, _spectralColorMapVM, Misura);
                    // The cursors are copied into a list at this moment, so later cursor changes
                    // do not reach this call.
                    _spectralHeatMap.PlotSpectralHeatMap(Misura.MainTimeHistory, vm.IsolationCursoriTab.Cursori.ToList(),
                        octaveMeasure);

                    // Registers the heat map on the color map view model so that the view model
                    // can reach it.
                    _spectralColorMapVM.ScottPlott = _spectralHeatMap;

                    // Each source of the current project gets its stretch of the time history
                    // highlighted.
                    foreach (var sorgente in vm.CurrentProject.Sorgenti)
                    {
                        _spectralHeatMap.HilightTimeHistory(sorgente);
                    }
                }
            }
        }
    }

    #region SPECTRAL COLOUR MAP

    private void ToolbarSetAxisScale_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void RadPathButton_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void PaneSpectralColorMap_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// One of the two routes to DisplayColorMap; the other is the Misura setter.
    /// </summary>
    private void PlotSpectralHeatMap_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is ScottPlot.WpfPlot plot)
        {
            DisplayColorMap(plot);

        }
    }

    private void SpectralColorMapControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    #endregion //SPECTRAL COLOUR MAP

    #region TIME HISTORY

    private void PaneSpectralTimeHistory_Loaded(object sender, RoutedEventArgs e)
    {
    }

    #region Spectral Time History

    /// <summary>
    /// If the heat map has not been built yet, this handler leaves _spectralThControl null and
    /// builds no profile.
    /// </summary>
    private void SpectralTimeHistoryControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is SpectralTimeHistoryControl control1 && _spectralHeatMap != null)
        {
            if (DataContext is IsolationMainVM vm && vm.Plot != null)
            {
                _spectralThControl = control1;
                // The profile draws on the first WpfPlot inside the time-history control and works
                // together with the heat map.
                var profile = new IsolationSpectralProfile(
                    TreeHelper.FindChildren<ScottPlot.WpfPlot>(_spectralThControl).First(),
                    _spectralHeatMap,
                    vm.Plot.SpectralProfileVM);
                _spectralThControl.Tag = profile;
                vm.Plot.SpectralProfileVM.ScottPlott = profile;

                control1.Tag = profile;
                control1.Misura = Misura;
                vm.ComandiGrafici.OnPropertyChanged("FrequencySelected"); // All'inizio è disabilitato e modificare un property reinizializza il plot.
            }
        }
    }

    #endregion //Spectral Time History

    #endregion //TIME HISTORY

    #region HISTOGRAM

    /// <summary>
    /// The bindings below are set on every load attempt, but the plots are built only when a
    /// measurement is present and both named plots are found.
    /// </summary>
    private void SpectralHistogramControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is SpectralHistogramControl control && _spectralHistogram == null)
        {
            if (DataContext is IsolationMainVM vm)
            {
                var spectralHistogramVm = control.DataContext as SpectralHistogramVM;
                if (spectralHistogramVm != null)
                {
                    // A MainVM already set on the histogram view model is kept.
                    if (spectralHistogramVm.MainVM == null)
                    {
                        spectralHistogramVm.MainVM = vm;
                    }
                    // Non aspetta il set del misura, ma imposta i parametri attualli alla creazione del control.
                    control.SetBinding(SpectralHistogramControl.IntervalloProperty,
                        new Binding("MainVM.TabCursori.CursorRange") { Mode = BindingMode.TwoWay, });
                    control.SetBinding(SpectralHistogramControl.TimeStampProperty,
                        new Binding("MainVM.TabCursori.CursorV0DT") { Mode = BindingMode.TwoWay, });
                    control.Misura = Misura;
                    // Overrides the module given in the constructor.
                    spectralHistogramVm.Module = ModulesEnum.Isolation;
                    spectralHistogramVm.MeasureDoc = Misura?.Metadata as OctaveMeasureDoc;

                    var name = control.FindName("HistogramStandard");
                    var plotGlobals = control.FindName("HistogramGlobals") as ScottPlot.WpfPlot;

                    // Both named plots and a measurement are needed; without them the histogram
                    // stays unbuilt.
                    if (name is ScottPlot.WpfPlot plotSingle && plotGlobals != null && Misura != null)
                    {
                        // Flegare la misura come isolamento sulla plot vm 
                        if (vm.ProcessingTab.GetPlot(Misura) is { } plotVM)
                        {
                            plotVM.SpectralHistogramVM = spectralHistogramVm;
                        }

                        _spectralHistogram = new IsolationSpectralHistogram(plotSingle, vm, plotGlobals, spectralHistogramVm);
                        spectralHistogramVm.ScottPlott = _spectralHistogram;
                        control.Tag = _spectralHistogram;
                        // Raised after ScottPlott is set, so bindings to CanShowSpettriMedi are
                        // evaluated again.
                        spectralHistogramVm.OnPropertyChanged("CanShowSpettriMedi");

                        _spectralHistogram.SetBindings(control);

                        // The dialog is owned by the window holding this control; a measurement is
                        // added only when the dialog returns true and both ProjectVM and the
                        // dialog's view model are present.
                        spectralHistogramVm.AddToProjectMeasurementsAction = (model, vM) =>
                        {
                            if (model is IsolationMainVM isModel)
                            {
                                AddToProjectMeasurementsView view = new AddToProjectMeasurementsView(isModel, vM);


                                if (view.ShowDialog(Window.GetWindow(this), null) == true)
                                {
                                    if (isModel.ProjectVM != null && view.ViewModel != null)
                                    {
                                        isModel.ProjectVM.AddMeasurement(view.ViewModel);
                                    }
                                }
                            }
                        };
                    }
                }
            }
        }
    }

    #endregion //HISTOGRAM

    private void DockingSpectral_PaneStateChange(object sender, RadRoutedEventArgs e)
    {
    }

    #region SPECTRAL HISTOGRAM

    private void PaneSpectralHistogram_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void SpectralHistogramControl1_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is SpectralHistogramControl control)
        {
            if (DataContext is IsolationMainVM vm)
                if (control.DataContext is SpectralHistogramVM spectralHistogramVm)
                {
                    // Each mouse press on the histogram raises a change notification named "Test"
                    // on its view model.
                    spectralHistogramVm.OnPropertyChanged("Test");
                }
        }
    }

    #endregion

    #region Layout

    /// <summary>
    /// Writes the docking named DockingSpectral into memory and rewinds the stream so the reader
    /// gets the whole layout; if no such docking exists, nothing is saved.
    /// </summary>
    public void SaveLayout()
    {
        MemoryStream stream = new MemoryStream();

        var dock = TreeHelper.FindChildren<RadDocking>(this).FirstOrDefault(rd => rd.Name == "DockingSpectral");
        if (dock != null)
        {
            dock.SaveLayout(stream);
            stream.Seek(0, SeekOrigin.Begin);
            StreamReader reader = new StreamReader(stream);
            var sLayout = reader.ReadToEnd();
            Configurator.Instance.SaveLayout(LayoutConfig.SpectralResult, sLayout);
        }
    }

    /// <summary>
    /// Only a DockingSpectral whose Tag is null is restored; an empty or missing saved layout
    /// leaves the default arrangement.
    /// </summary>
    public void LoadLayout()
    {
        _log.Log.Debug("Begin");

        var sLayout = Configurator.Instance.LoadLayout(LayoutConfig.SpectralResult);

        var dock = TreeHelper.FindChildren<RadDocking>(this)
            .FirstOrDefault(rd => rd.Name == "DockingSpectral" && rd.Tag == null);


        if (!string.IsNullOrEmpty(sLayout) && dock != null)
        {
            using Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(sLayout));

            stream.Seek(0, SeekOrigin.Begin);
            try
            {
                // A layout that cannot be loaded is logged and not rethrown, so the heat map is
                // still drawn afterwards.
                dock.LoadLayout(stream);
            }
            catch (Exception e)
            {
                _log.Log.Error(e);
            }
        }

        _log.Log.Debug("End");
    }
    #endregion
}
