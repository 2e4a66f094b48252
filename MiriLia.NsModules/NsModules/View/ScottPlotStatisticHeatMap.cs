using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Heat map of a statistic per time slot (TimeEntries: the slots covered, the level range and the
    /// class × slot matrix, row 0 drawn on top): one column per slot of Parameters.TimeRange, one row
    /// per class. Vertical cursors stand on slots, horizontal ones on classes.
    /// </summary>
    public class ScottPlotStatisticHeatMap : ScottPlotStatistic
    {
        protected AnalisiStatisticaResult _statistica;
        protected double[,] _intensità = new double[0, 0];
        /// <summary>Width of a slot as an OLE date (days).</summary>
        protected double _stepX;

        public ScottPlotStatisticHeatMap(ScottPlot.WpfPlot control, MainPlotControl window, List<AnalisiStatisticaResult> analisi, string docId = "")
            : base(control, window, analisi, docId)
        {
            _statistica = analisi?.FirstOrDefault();
        }

        public override void Statistica(AnalisiStatisticaResult stat, MainWindowViewModel mainVM)
        {
            try
            {
                _statistica = stat;
                _cursori = stat.Cursors.Select(c => (CursorBase)c).ToList();
                _stepX = (stat.Parameters?.TimeRange ?? TimeSpan.Zero).TotalDays;
                LoadIntensities(stat);

                var colorMap = ScottPlot.Drawing.Colormap.Viridis;
                var heatmap = PlotCtl.AddHeatmap(_intensità, colorMap);
                heatmap.OffsetX = _minX;
                heatmap.CellWidth = _stepX;
                var colorbar = PlotCtl.AddColorbar(colorMap);
                colorbar.MinValue = _intensità.Cast<double>().DefaultIfEmpty(0).Min();
                colorbar.MaxValue = _intensità.Cast<double>().DefaultIfEmpty(0).Max();

                // Rows run from the top down (the engine puts the highest class on top), so row r from the bottom is class min + r × width.
                var righe = _intensità.GetLength(0);
                PlotCtl.SetAxisLimits(_minX, _maxX, 0, righe);
                PlotCtl.SetOuterViewLimits(_minX, _maxX, 0, righe);
                PlotCtl.XAxis.DateTimeFormat(true);
                PlotCtl.YTicks(Enumerable.Range(0, righe).Select(r => r + 0.5).ToArray(), Enumerable.Range(0, righe).Select(Classe).ToArray());
                PlotCtl.Title(stat.Name);
                Statistiche[stat.Id ?? string.Empty] = stat;

                ViewCursors(_minX, 0, _stepX);
                Control.Render(false);
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
        }

        /// <summary>The matrix and the extent of the plot from the statistic's TimeEntries.</summary>
        protected virtual void LoadIntensities(AnalisiStatisticaResult stat)
        {
            _intensità = stat.TimeEntries.Item3 ?? new double[0, 0];
            _minX = stat.TimeEntries.Item1?.Start.ToOADate() ?? 0;
            _maxX = Math.Max(stat.TimeEntries.Item1?.End.ToOADate() ?? 0, _minX + _stepX * _intensità.GetLength(1));
            _minY = stat.TimeEntries.Item2?.Start ?? 0;
            _maxY = stat.TimeEntries.Item2?.End ?? 0;
        }

        /// <summary>Shows the statistic's cursors: vertical ones on the slot after minX (one more slot each), horizontal ones mid-height.</summary>
        protected void ViewCursors(double minX, double minY, double stepX)
        {
            foreach (var c in _cursori ?? [])
            {
                if (c.Type == CursorType.V)
                    ViewVerticalCursor(true, c.Id, c.PositionX ?? minX + stepX * (c.Id + 1));
                else
                    ViewHorizontalCursor(true, c.Id, c.PositionY != 0 ? c.PositionY : minY + _intensità.GetLength(0) / 2.0);
            }
        }

        public override void Refresh()
        {
            PlotCtl.Clear();
            VerticalCursors.Clear();
            HorizontalCursors.Clear();
            if (_statistica != null)
                Statistica(_statistica, _mainVM);
        }

        public override string CursorPositionFormatter(string id, bool vertical, double arg)
        {
            var riga = Math.Clamp((int)Math.Truncate(arg), 0, Math.Max(0, _intensità.GetLength(0) - 1));
            return vertical ? $"S{id}: {DateTime.FromOADate(arg):dd/MM/yyyy HH:mm:ss}" : $"S{id}: {Classe(riga)} dB";
        }

        /// <summary>The end of slot (count of vertical cursors + 1) when no position is given.</summary>
        protected override double GetVCursorDefPositionX(object objInitialPosition) =>
            objInitialPosition is double x && x != double.MinValue ? x : _minX + _stepX * (VerticalCursors.Count + 1);

        protected override double GetHCursorDefPositionY(double? initialPosition) => initialPosition ?? _intensità.GetLength(0) / 2.0;

        /// <summary>The share of each class (lowest first) in the slot under the cursor; none outside the slots.</summary>
        protected override List<GraphicPoint> GetPointNearestX(int key, out int pointPrecisionX)
        {
            pointPrecisionX = 0;
            var punti = new List<GraphicPoint>();
            if (!VerticalCursors.ContainsKey(key) || _stepX <= 0)
                return punti;
            var colonna = (int)Math.Truncate((VerticalCursors[key].X - _minX) / _stepX);
            var righe = _intensità.GetLength(0);
            if (0 <= colonna && colonna < _intensità.GetLength(1))
                for (int r = 0; r < righe; r++)
                    punti.Add(new GraphicPoint(VerticalCursors[key].X, _intensità[righe - 1 - r, colonna], colonna, Classe(r)));
            return punti;
        }

        /// <summary>The class of a row counted from the bottom: its label when the statistic has one per row.</summary>
        private string Classe(int rigaDalBasso)
        {
            var righe = _intensità.GetLength(0);
            return _statistica?.Labels?.Count == righe
                ? _statistica.Labels[righe - 1 - rigaDalBasso]
                : $"{_minY + rigaDalBasso * (double)(_statistica?.ClassRange ?? 0):N1}";
        }
    }
}
