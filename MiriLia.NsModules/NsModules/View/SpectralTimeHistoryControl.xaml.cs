using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// The time history of the selected frequency band of a spectrogram: the host puts its profile plot in Tag.
    /// </summary>
    public partial class SpectralTimeHistoryControl : UserControl
    {
        public Misura Misura { get; set; }

        public SpectralTimeHistoryControl()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is MainWindowViewModel vm)
                    vm.ComandiGrafici.PropertyChanged += (s2, e2) =>
                    {
                        if (e2.PropertyName == "FrequencySelected")
                            DisegnaProfilo(vm);
                    };
            };
        }

        /// <summary>Draws the band of the profile view model (the lowest band until one is picked) of the measurement on the profile plot.</summary>
        private void DisegnaProfilo(MainWindowViewModel vm)
        {
            if (Tag is ScottPlotSpectralProfile profilo && Misura?.Metadata is OctaveMeasureDoc omd && Misura.MainTimeHistory?.Count > 0)
                profilo.PlotSpectralProfile(Misura.MainTimeHistory, omd, vm.Plot?.SpectralProfileVM?.Frequency ?? 0);
        }
    }
}
