using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot.Drawing;
using ScottPlot.Plottable;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Spectral heat map (sonogram) of a measurement: time on X, bands on Y (band b spans b to
    /// b+1, the lowest at the bottom), level in colour through a colour scale of level classes.
    /// A vertical cursor reads the spectrum at its time and moves the spectral profile's cursor
    /// with it; a horizontal cursor picks the band of the profile.
    /// </summary>
    public class ScottPlotSpectralHeatMap : ScottPlott, IPlotterColorMap
    {
        /// <summary>The view model of the colour map shown (none on the statistics screens).</summary>
        protected SpectralVMBase _spectralVM;
        protected Heatmap _heatmap;
        protected Colorbar _colorbar;
        protected double[,] _intensità = new double[0, 0];
        protected List<double> _bande = new List<double>();
        private Colormap _colormap = Colormap.Viridis;

        public ScottPlotSpectralHeatMap(ScottPlot.WpfPlot control, MainPlotControl window, string docId = "") : base(control, window, docId)
        {
        }

        /// <summary>
        /// Draws the spectra of th (the bands of omd) and places the cursors among cursori that
        /// are plot cursors (or the cursor tab's cursors of plot cursors).
        /// </summary>
        public void PlotSpectralHeatMap(TimeHistory th, IEnumerable<object> cursori, OctaveMeasureDoc omd)
        {
            PlotCtl.Clear();
            Signals.Clear();
            VerticalCursors.Clear();
            HorizontalCursors.Clear();
            _bande = omd?.bands?.ToList() ?? new List<double>();
            if (_spectralVM != null)
            {
                _spectralVM.Bands = _bande;
                _spectralVM.MeasureDoc = omd;
            }
            var n = th.Count;
            var nb = _bande.Count;
            _intensità = new double[nb, n];
            for (var t = 0; t < n; t++)
                for (var b = 0; b < nb; b++)
                    _intensità[nb - 1 - b, t] = b < th.Values[t].Length ? th.Values[t][b] : double.NaN;
            _xs = th.Timestamps.Select(ts => ts.ToOADate()).ToArray();
            var cella = n > 1 ? _xs[1] - _xs[0] : TimeSpan.FromMilliseconds(th.Period).TotalDays;
            var valori = _intensità.Cast<double>().Where(double.IsFinite).ToList();
            (_minZ, _maxZ) = valori.Count > 0 ? (valori.Min(), valori.Max()) : (double.NaN, double.NaN);
            _heatmap = PlotCtl.AddHeatmap(_intensità, _colormap);
            _heatmap.CellWidth = cella;
            _heatmap.OffsetX = n > 0 ? _xs[0] : 0;
            _colorbar = PlotCtl.AddColorbar(_colormap);
            (_minX, _maxX, _minY, _maxY) = (_heatmap.OffsetX, _heatmap.OffsetX + n * cella, 0, nb);
            PlotCtl.YAxis.ManualTickPositions(_bande.Select((b, i) => i + 0.5).ToArray(), SpectralVMBase.GetLabelView(_bande.Select(b => b.ToString()).ToArray(), nb < 32).ToArray());
            PlotCtl.XAxis.TickLabelFormat(x => DateTime.FromOADate(x).ToString("HH:mm:ss"));
            DefaultAxisLimit2(_unitàDiMisura);
            foreach (var c in cursori?.Select(o => o is Model.NsCursor n ? n.Internal : o).OfType<Cursor>() ?? Enumerable.Empty<Cursor>())
                AddCursor(c);
            Control.Render(false);
        }

        /// <summary>Shows the whole measurement and all its bands.</summary>
        public virtual void DefaultAxisLimit(UnitàDiMisura um)
        {
            PlotCtl.SetAxisLimits(_minX, _maxX, _minY, _maxY);
            Control.Render(false);
        }

        /// <summary>Shows the whole measurement and all its bands, with the colour scale over the levels measured.</summary>
        public void DefaultAxisLimit2(UnitàDiMisura um)
        {
            if (_heatmap != null && !double.IsNaN(_minZ))
            {
                _heatmap.Update(_intensità, null, _minZ, _maxZ);
                _colorbar.MinValue = _minZ;
                _colorbar.MaxValue = _maxZ;
            }
            PlotCtl.SetAxisLimits(_minX, _maxX, _minY, _maxY);
            Control.Render(false);
        }

        /// <summary>The level of every band at the time (OLE Automation date) of vertical cursor key; the point is the band of horizontal cursor 0.</summary>
        protected override List<GraphicPoint> GetPointNearestX(int key, out int pointPrecisionX)
        {
            pointPrecisionX = 0;
            var points = new List<GraphicPoint>();
            if (VerticalCursors.TryGetValue(key, out var cursor) && _xs.Length > 0)
            {
                var t = Array.IndexOf(_xs, GetPointNearestX(cursor.X));
                var nb = _bande.Count;
                for (var b = 0; b < nb; b++)
                    points.Add(new GraphicPoint(_xs[t], _intensità[nb - 1 - b, t], t, _bande[b].ToString()));
                if (HorizontalCursors.TryGetValue(0, out var h))
                    pointPrecisionX = Math.Clamp((int)Math.Floor(((HLine)h.Line).Y), 0, Math.Max(0, nb - 1));
            }
            return points;
        }

        protected override void VLineDragged(int key, bool isModified = true, string? vistaId = null)
        {
            VlineDragged2(key, isModified);
        }

        /// <summary>
        /// Puts vertical cursor key on the nearest time, hands the spectrum there to the plot
        /// commands and moves the profile's cursor to the same time.
        /// </summary>
        protected void VlineDragged2(int key, bool isModified)
        {
            if (!VerticalCursors.TryGetValue(key, out var cursor) || _xs.Length == 0)
                return;
            cursor.X = GetPointNearestX(cursor.X);
            var points = GetPointNearestX(key, out var precision);
            _mainVM?.ComandiGrafici.SetVCursorPosition(points, precision, true, key, isModified, isDate: true, plot: _mainVM.Plot);
            _mainVM?.Plot?.SpectralProfileVM?.ScottPlott?.CursorAlign(key, CursorType.Vertical, cursor.X, isModified);
            Control.Render(false);
        }

        /// <summary>Puts horizontal cursor key in the middle of its band and makes that band the profile's.</summary>
        protected override void HLineDragged(int key)
        {
            if (!HorizontalCursors.TryGetValue(key, out var cursor) || _bande.Count == 0)
                return;
            var line = (HLine)cursor.Line;
            var band = Math.Clamp((int)Math.Floor(line.Y), 0, _bande.Count - 1);
            line.Y = band + 0.5;
            var profile = _mainVM?.Plot?.SpectralProfileVM;
            if (profile != null)
                profile.Frequency = Math.Log10(_bande[band]);
            _mainVM?.ComandiGrafici.SetHCursorPosition(0, _bande[band], false, key);
            Control.Render(false);
        }

        public void CursorMove(int key, bool vertical = true, bool isModified = true)
        {
            if (vertical)
                VlineDragged2(key, isModified);
            else
                HLineDragged(key);
        }

        /// <summary>
        /// Colours the levels by class: each class of coloriIntensità in its colour, levels below
        /// the first in underIntensity and above the last in overIntensity.
        /// </summary>
        public void SetColorBar(IList<ColorIntensity> coloriIntensità, double ampiezzaClassi, Color underIntensity, Color overIntensity)
        {
            if (coloriIntensità.Count == 0)
                return;
            var min = coloriIntensità[0].Range.Start;
            var max = coloriIntensità[^1].Range.End;
            _colormap = new Colormap(new ClassiColormap(coloriIntensità, min, max, underIntensity, overIntensity));
            if (_heatmap != null)
            {
                _heatmap.Update(_intensità, _colormap, min, max);
                PlotCtl.Remove(_colorbar);
                _colorbar = PlotCtl.AddColorbar(_colormap);
                _colorbar.MinValue = min;
                _colorbar.MaxValue = max;
            }
            Control.Render(false);
        }

        /// <summary>The classes of width ampiezzaClassi over the range, each coloured from the colour scale shown.</summary>
        public IList<ColorIntensity> GetIntiensities(Intervallo<double> intervalloComplessivo, double ampiezzaClassi)
        {
            var classi = new List<ColorIntensity>();
            if (ampiezzaClassi <= 0 || intervalloComplessivo.End <= intervalloComplessivo.Start)
                return classi;
            var span = intervalloComplessivo.End - intervalloComplessivo.Start;
            for (var start = intervalloComplessivo.Start; start < intervalloComplessivo.End; start += ampiezzaClassi)
            {
                var centro = (start + Math.Min(start + ampiezzaClassi, intervalloComplessivo.End)) / 2;
                var colore = _colormap.GetColor((byte)Math.Round(255 * (centro - intervalloComplessivo.Start) / span));
                classi.Add(new ColorIntensity { Range = new Intervallo<double> { Start = start, End = Math.Min(start + ampiezzaClassi, intervalloComplessivo.End) }, Color = colore });
            }
            return classi;
        }

        /// <summary>A colour scale of level classes over min..max (the byte value 0..255 spans it).</summary>
        private class ClassiColormap : IColormap
        {
            private readonly IList<ColorIntensity> _classi;
            private readonly double _min, _max;
            private readonly Color _under, _over;

            public ClassiColormap(IList<ColorIntensity> classi, double min, double max, Color under, Color over)
            {
                (_classi, _min, _max, _under, _over) = (classi, min, max, under, over);
            }

            public string Name => "Classi";

            public (byte red, byte green, byte blue) GetRGB(byte value)
            {
                var livello = _min + (_max - _min) * value / 255.0;
                var colore = livello < _classi[0].Range.Start ? _under
                    : livello > _classi[^1].Range.End ? _over
                    : _classi.FirstOrDefault(c => c.Range.Start <= livello && livello <= c.Range.End)?.Color ?? _over;
                return (colore.R, colore.G, colore.B);
            }
        }
    }
}
