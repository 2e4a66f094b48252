using System.Linq;
using System.Windows;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.View
{
    public partial class MainPlotControl
    {
        private ScottPlotSpectralHeatMapBase _heatMap;

        /// <summary>
        /// The colour map takes the axis settings. The window's measurement is spectral: its spectra are drawn on the colour map (the plotter of the colour
        /// map's view model, whose sources plot it owns), which is shown with the profile of its band and the spectrum at the cursor. Once per window.
        /// </summary>
        private void SpectralColorMap_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel;
            // The colour map's axis settings (its toolbar's axis button runs PlotVM.SetAxisScale): asked in the dialog, given to the colour map.
            if (vm?.Plot is { SetAxis: null } plotVM)
            {
                plotVM.AxisSettings ??= (mainVM, par) =>
                {
                    var view = new AxisSettingsView(mainVM, par);
                    var ok = view.ShowDialog(Window.GetWindow(this), null) == true;
                    view.ViewModel?.SaveSettings();
                    return ok ? view.ViewModel : null;
                };
                plotVM.SetAxis = settings => _heatMap?.SetAxis(settings) ?? false;
            }
            if (_heatMap != null || vm?.Plot == null || vm.VistaAttiva?.FirstMisuraAssociata is not { Metadata: OctaveMeasureDoc omd } misura)
                return;
            _heatMap = new ScottPlotSpectralHeatMapBase(SpectralColorMap.PlotSpectralHeatMap, this, misura.Document?.Id ?? string.Empty, vm.Plot.SpectralColorMapVM);
            vm.Plot.SpectralColorMapVM.ScottPlott = _heatMap;
            SpectralColorMap.Tag = _heatMap;
            _heatMap.PlotSpectralHeatMap(misura.MainTimeHistory, vm.TabCursori.Cursori.Select(c => c.Internal), omd);
            SpectralColorMap.Visibility = Visibility.Visible;
            // The colour scale's dialog (ColorPaletteSettingsCommand): with no classes yet, classes of the width it starts with over the levels drawn.
            vm.Plot.SpectralColorMapVM.GetColorIntensities ??= (intensità, um) =>
            {
                var (min, max) = _heatMap.GetMinMaxZ();
                var classi = intensità.Count > 0 ? intensità : _heatMap.GetIntiensities(new Intervallo<double> { Start = Math.Floor(min), End = Math.Ceiling(max) }, new ColorbarSettingsVM(intensità, um).AmpiezzaClassiIntensità).ToList();
                var settings = new ColorbarSettingsVM(classi, um);
                return new OkCancelWindow { Content = new ColorbarSettingsControl(), DataContext = settings }.ShowDialog(Window.GetWindow(this), vm) == true ? settings : null;
            };
            // The band's profile under it, one of the window's plots (PlotId: it redraws while the window is the active one).
            var profilo = new ScottPlotSpectralProfile(SpectralProfile.PlotTimeHistory, this, _heatMap);
            vm.Plot.SpectralProfileVM.ScottPlott = profilo;
            vm.VistaAttiva.PlotId.Add(profilo.Id);
            (SpectralProfile.Tag, SpectralProfile.Misura, SpectralProfile.Visibility) = (profilo, misura, Visibility.Visible);
            vm.ComandiGrafici.OnPropertyChanged("FrequencySelected");
            // The spectrum at the time cursor beside them (the plot's SpectralHistogramVM, where the tonal component shown is confirmed by ButtonConfermaTonale).
            var istogramma = new ScottPlotSpectralHistogram(SpectralHistogram.HistogramStandard, this, SpectralHistogram.HistogramGlobals, misura.Document?.Id ?? string.Empty);
            (vm.Plot.SpectralHistogramVM ??= new SpectralHistogramVM(vm, ModulesEnum.NS3)).ScottPlott = istogramma;
            (SpectralHistogram.Tag, SpectralHistogram.Misura, SpectralHistogram.Visibility) = (istogramma, misura, Visibility.Visible);
            istogramma.SetBindings(SpectralHistogram);
            SpectralHistogram.SetBinding(SpectralHistogramControl.TimeStampProperty, "TabCursori.CursorV0DT");
        }
    }
}
