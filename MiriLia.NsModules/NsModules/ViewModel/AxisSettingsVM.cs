using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// View model of the axis settings dialog of a measurement's plots: the level range
    /// (RangeAmplitude), the frequency range among the bands shown (FrequenzaSelezionataStart/End)
    /// and the width of the visible time window (SizeTempo). The dialog starts from the settings
    /// last saved (SaveSettings) or, without them, from what the plots show.
    /// </summary>
    public class AxisSettingsVM : ViewModelBase
    {
        private static AxisSettingsVM _salvate;

        protected MainWindowViewModel _mainVM;
        protected TimeSpan _sizeTimeMeasure;
        private bool _fromHistogram;
        private double _frequenzaSelezionataStart;
        private double _frequenzaSelezionataEnd;
        private TimeSpan? _sizeTempo;
        private RelayCommand _resetAmplitudeCommand, _resetFrequencyCommand, _resetTimeCommand;

        public AxisSettingsVM(MainWindowViewModel mainVM, SetAxisScaleParameter par)
        {
            _mainVM = mainVM;
            Parameter = par ?? new SetAxisScaleParameter();
            SetDefaultAmplitude();
            SetDefaultFrequency();
            SizeTempo = GetSizeTempo(mainVM);
            if (_salvate != null)
            {
                RangeAmplitude = new Intervallo<double> { Start = _salvate.RangeAmplitude.Start, End = _salvate.RangeAmplitude.End };
                if (FrequenzeDisponibili.Contains(_salvate.FrequenzaSelezionataStart) && FrequenzeDisponibili.Contains(_salvate.FrequenzaSelezionataEnd))
                {
                    FrequenzaSelezionataStart = _salvate.FrequenzaSelezionataStart;
                    FrequenzaSelezionataEnd = _salvate.FrequenzaSelezionataEnd;
                }
                if (_salvate.SizeTempo > TimeSpan.Zero && _salvate.SizeTempo <= _sizeTimeMeasure)
                    SizeTempo = _salvate.SizeTempo;
            }
        }

        public MainWindowViewModel MainVM => _mainVM;

        /// <summary>Which axes the dialog shows.</summary>
        public SetAxisScaleParameter Parameter { get; }

        public bool ShowTimeAxis => Parameter.ShowTimeAxis;

        public bool ShowFrequencyAxis => Parameter.ShowFrequencyAxis;

        /// <summary>True when the plot set is a spectral histogram (bands on X, levels on Y).</summary>
        protected virtual bool _isHistogram => _mainVM?.Plot?.SpectralHistogramVM?.Bands.Count > 0;

        /// <summary>True when the dialog was opened from the histogram.</summary>
        public virtual bool FromHistogram { get => _fromHistogram; set { _fromHistogram = value; OnPropertyChanged(nameof(FromHistogram)); } }

        /// <summary>Level range (dB) of the level axis.</summary>
        public Intervallo<double> RangeAmplitude { get; protected set; } = new Intervallo<double>();

        public double RangeAmplitudeStart { get => RangeAmplitude.Start; set { RangeAmplitude.Start = value; OnPropertyChanged(nameof(RangeAmplitudeStart)); } }

        public double RangeAmplitudeEnd { get => RangeAmplitude.End; set { RangeAmplitude.End = value; OnPropertyChanged(nameof(RangeAmplitudeEnd)); } }

        /// <summary>Bands (Hz) the frequency range can start and end at.</summary>
        public List<double> FrequenzeDisponibili { get; protected set; } = new List<double>();

        public double FrequenzaSelezionataStart { get => _frequenzaSelezionataStart; set { _frequenzaSelezionataStart = value; OnPropertyChanged(nameof(FrequenzaSelezionataStart)); } }

        public double FrequenzaSelezionataEnd { get => _frequenzaSelezionataEnd; set { _frequenzaSelezionataEnd = value; OnPropertyChanged(nameof(FrequenzaSelezionataEnd)); } }

        /// <summary>Width of the visible time window; null leaves it as it is.</summary>
        public TimeSpan? SizeTempo { get => _sizeTempo; set { _sizeTempo = value; OnPropertyChanged(nameof(SizeTempo)); OnPropertyChanged(nameof(SizeTempoSecondi)); } }

        /// <summary>SizeTempo in seconds, for the dialog's text box.</summary>
        public double SizeTempoSecondi { get => SizeTempo?.TotalSeconds ?? 0; set => SizeTempo = TimeSpan.FromSeconds(value); }

        public RelayCommand ResetAmplitudeCommand => _resetAmplitudeCommand ??= new RelayCommand(ResetAmplitudeCommand_Execute);

        public RelayCommand ResetFrequencyCommand => _resetFrequencyCommand ??= new RelayCommand(ResetFrequencyCommand_Execute);

        public RelayCommand ResetTimeCommand => _resetTimeCommand ??= new RelayCommand(ResetTimeCommand_Execute);

        /// <summary>Keeps these settings: the next dialog starts from them.</summary>
        public void SaveSettings()
        {
            _salvate = this;
        }

        protected virtual void ResetAmplitudeCommand_Execute(object? obj)
        {
            SetDefaultAmplitude();
        }

        protected virtual void ResetFrequencyCommand_Execute(object? obj)
        {
            SetDefaultFrequency();
        }

        protected virtual void ResetTimeCommand_Execute(object? obj)
        {
            SizeTempo = GetSizeTempo(_mainVM);
        }

        /// <summary>The histogram plot open, null when the plot open has none.</summary>
        protected virtual IPlotterHistogram? GetHistogramPlot()
        {
            return _mainVM?.Plot?.SpectralHistogramVM?.ScottPlott as IPlotterHistogram;
        }

        /// <summary>The bands of the histogram shown, from the first to the last.</summary>
        protected virtual void SetDefaultFrequency()
        {
            SetDefaultFrequencyPlotter(GetHistogramPlot());
        }

        /// <summary>The bands of the histogram that plot draws (the histogram open), from the first shown to the last.</summary>
        protected void SetDefaultFrequencyPlotter(IPlotterHistogram? plot)
        {
            var histogram = _mainVM?.Plot?.SpectralHistogramVM;
            if (plot == null || histogram?.ScottPlott != plot)
                return;
            FrequenzeDisponibili = histogram.Bands.ToList();
            var shown = histogram.FilteredBands;
            FrequenzaSelezionataStart = shown.FirstOrDefault();
            FrequenzaSelezionataEnd = shown.LastOrDefault();
            OnPropertyChanged(nameof(FrequenzeDisponibili));
        }

        /// <summary>From the lowest to the highest level of the plot shown (the histogram's plot on a histogram).</summary>
        protected virtual void SetDefaultAmplitude()
        {
            var plot = _isHistogram ? _mainVM?.Plot?.SpectralHistogramVM?.ScottPlott : _mainVM?.Plot?.ScottPlott;
            if (plot != null)
                SetDefaultAmplitudePlotter(plot);
        }

        /// <summary>From the lowest to the highest level that plot draws.</summary>
        protected void SetDefaultAmplitudePlotter(IPlotter plot)
        {
            var (min, max) = plot.GetMinMaxY();
            if (!double.IsNaN(min) && !double.IsNaN(max))
            {
                RangeAmplitudeStart = min;
                RangeAmplitudeEnd = max;
            }
        }

        /// <summary>Duration of the measurement drawn in the plot (zero without one).</summary>
        protected virtual TimeSpan GetSizeTempo(MainWindowViewModel mainVM)
        {
            var (min, max) = mainVM?.Plot?.ScottPlott?.GetMinMaxX() ?? (0, 0);
            _sizeTimeMeasure = max > min ? TimeSpan.FromDays(max - min) : TimeSpan.Zero;
            return _sizeTimeMeasure;
        }
    }
}
