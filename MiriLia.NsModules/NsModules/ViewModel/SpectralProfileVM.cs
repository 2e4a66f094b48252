using System;
using System.Linq;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// View model of the spectral profile: the time history of one band of a spectral
    /// measurement. Frequency selects the band: a log10 position on the band axis (3 is 1000 Hz),
    /// or the frequency itself when it is above the bands' log10 range (FFT, statistics).
    /// </summary>
    public class SpectralProfileVM : SpectralVMBase
    {
        private double _frequency;
        private TimeHistory _timeHistory;

        public SpectralProfileVM(MainWindowViewModel mainVM) : base(mainVM)
        {
        }

        public double Frequency
        {
            get => _frequency;
            set { _frequency = value; OnPropertyChanged(nameof(Frequency)); OnPropertyChanged(nameof(Band)); OnPropertyChanged(nameof(Label)); }
        }

        /// <summary>Index of the band nearest to <see cref="Frequency"/> (0 without bands).</summary>
        public int Band
        {
            get
            {
                if (Bands.Count == 0)
                    return 0;
                var hz = Frequency > Math.Log10(Bands.Max()) + 1 ? Frequency : Math.Pow(10, Frequency);
                var nearest = 0;
                for (var i = 1; i < Bands.Count; i++)
                {
                    if (Math.Abs(Math.Log10(Bands[i] / hz)) < Math.Abs(Math.Log10(Bands[nearest] / hz)))
                        nearest = i;
                }
                return nearest;
            }
        }

        /// <summary>Centre frequency (Hz) of the band shown, 0 without bands.</summary>
        public double CentralBand => Bands.Count > 0 ? Bands[Band] : 0;

        /// <summary>Name of the profile: the band shown, e.g. "1 kHz".</summary>
        public string Label => CentralBand.ToString().GetKilo("Hz");

        /// <summary>Weighting of the overall level the measurement carries beside its bands.</summary>
        public string AuxiliaryPonderation { get; set; }

        /// <summary>The band's time history.</summary>
        public TimeHistory TimeHistory { get => _timeHistory; set { _timeHistory = value; OnPropertyChanged(nameof(TimeHistory)); } }

        /// <summary>True when the active view shows the plot with this id.</summary>
        internal bool IsTabAttivo(string plotId) => MainVM?.VistaAttiva2?.PlotId.Contains(plotId) ?? false;

        /// <summary>Tells the views bound to the band's time history that its values have been filled in (they are set in place after it is assigned).</summary>
        internal void SetVisteCompatibili() => OnPropertyChanged(nameof(TimeHistory));
    }
}
