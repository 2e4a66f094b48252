using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;

namespace MiriLia.NsModules
{
    /// <summary>
    /// Base of the view models of the spectral plots: the frequency bands of the measurement
    /// shown, the range of them the plot is filtered to, and the bands' positions on the plot's
    /// log10 frequency axis.
    /// </summary>
    public class SpectralVMBase : MainVMPartBase
    {
        private List<double> _bands = new List<double>();
        private int _filterStart;
        private int _filterEnd = -1;
        private OctaveMeasureDoc _measureDoc;

        public SpectralVMBase() : base((MainWindowViewModel)null)
        {
        }

        public SpectralVMBase(MainWindowViewModel mainVM) : base(mainVM)
        {
        }

        /// <summary>The spectral measurement shown.</summary>
        public new OctaveMeasureDoc MeasureDoc
        {
            get => _measureDoc;
            set { _measureDoc = value; OnPropertyChanged(nameof(MeasureDoc)); }
        }

        public OctaveMeasureDoc Omc => MeasureDoc;

        /// <summary>Size bounds (px) of the plot's X axis area; free unless a view model sets them.</summary>
        public virtual SizeLimit SizeLimitX { get; protected set; } = new SizeLimit();

        /// <summary>Size bounds (px) of the plot's secondary Y axis area; free unless a view model sets them.</summary>
        public virtual SizeLimit SizeLimitY2 { get; protected set; } = new SizeLimit();

        /// <summary>Band centre frequencies (Hz); setting them shows them all again.</summary>
        public List<double> Bands
        {
            get => _bands;
            set
            {
                _bands = value ?? new List<double>();
                _filterStart = 0;
                _filterEnd = _bands.Count - 1;
                OnPropertyChanged(nameof(Bands));
                OnPropertyChanged(nameof(FilteredBands));
            }
        }

        /// <summary>log10 of every band: its position on the plot's frequency axis.</summary>
        public double[] Log10Bands => _bands.Select(Math.Log10).ToArray();

        /// <summary>The bands from the first to the last filter index.</summary>
        public List<double> FilteredBands => _filterEnd < _filterStart ? new List<double>() : _bands.Skip(_filterStart).Take(_filterEnd - _filterStart + 1).ToList();

        public double[] Log10BandsFiltered => FilteredBands.Select(Math.Log10).ToArray();

        /// <summary>Shows the bands from index start to index end (both kept inside the bands).</summary>
        public void SetFilterIndexes(int start, int end)
        {
            _filterStart = Math.Max(0, start);
            _filterEnd = Math.Min(_bands.Count - 1, end);
            OnPropertyChanged(nameof(FilteredBands));
        }

        /// <summary>
        /// Index in <see cref="Bands"/> of the shown band whose step holds the log10 position x
        /// (half the distance to its neighbours on each side), or -1 outside the shown bands.
        /// </summary>
        public int GetBandFromPosition(double x)
        {
            var filtered = Log10BandsFiltered;
            if (filtered.Length == 0)
                return -1;
            var half = filtered.Length > 1 ? (filtered[^1] - filtered[0]) / (filtered.Length - 1) / 2 : 0.5;
            if (x < filtered[0] - half || x > filtered[^1] + half)
                return -1;
            var nearest = 0;
            for (var i = 1; i < filtered.Length; i++)
            {
                if (Math.Abs(filtered[i] - x) < Math.Abs(filtered[nearest] - x))
                    nearest = i;
            }
            return _filterStart + nearest;
        }

        /// <summary>Centre frequency (Hz) of the band at log10 position x, NaN outside the bands.</summary>
        public double GetBandFromY(double x)
        {
            var index = GetBandFromPosition(x);
            return index >= 0 ? _bands[index] : double.NaN;
        }

        /// <summary>
        /// Tick labels of the bands ("125", "1k", "12.5k"); with all false only every third band
        /// (the octave centres of a third-octave spectrum) gets its label, the others an empty one.
        /// </summary>
        public static IEnumerable<string> GetLabelView(string[] bande, bool all)
        {
            for (var i = 0; i < bande.Length; i++)
            {
                if (!all && i % 3 != 0)
                {
                    yield return string.Empty;
                    continue;
                }
                yield return double.TryParse(bande[i], out var f) && f >= 1000 ? $"{f / 1000:0.##}k" : bande[i];
            }
        }

        /// <summary>Positions and labels of the frequency ticks: every shown band.</summary>
        public virtual (double[] positions, string[] labels) GetSampleTicksX(Plot plotCtl, System.Drawing.Font font, double controlHeight = -1)
        {
            var filtered = FilteredBands;
            return (filtered.Select(Math.Log10).ToArray(), GetLabelView(filtered.Select(b => b.ToString()).ToArray(), true).ToArray());
        }

        /// <summary>
        /// Positions and labels of the frequency ticks that fit the plot's width: a label takes
        /// about 0.6 of the font size per character, rotated by 45 degrees, and when the labels of
        /// all bands don't fit only one band every n gets its label. controlWidth (the plot's width
        /// when not positive) is set to the width used.
        /// </summary>
        protected (double[] positions, string[] labels) TickLabelsAndPositionByControlWidth(Plot plotCtl, System.Drawing.Font font, ref double controlWidth)
        {
            var filtered = FilteredBands;
            var labels = GetLabelView(filtered.Select(b => b.ToString()).ToArray(), true).ToArray();
            if (controlWidth <= 0)
                controlWidth = plotCtl.XAxis.Dims.FigureSizePx;
            var step = 1;
            if (controlWidth > 0 && labels.Length > 0)
            {
                var labelWidth = (labels.Max(l => l.Length) * font.Size * 0.6 + font.Size) * Math.Sqrt(0.5);
                step = Math.Max(1, (int)Math.Ceiling(labels.Length * labelWidth / controlWidth));
            }
            for (var i = 0; i < labels.Length; i++)
            {
                if (i % step != 0)
                    labels[i] = string.Empty;
            }
            return (filtered.Select(Math.Log10).ToArray(), labels);
        }
    }
}
