/*
 * Plots statistical analysis results as step charts with draggable cursors. Statistica turns each
 * result's entries into one step scatter, colours it through SetColor, sets axis boundaries from
 * the data and records both scatter and result by id; Refresh clears everything and replays
 * Statistica over every stored analysis. Cursors come from the last analysis passed to the
 * constructor and are redrawn after each plot, with vertical ones snapping to the latest x values.
 * ScottPlotStatisticDistribution adds default cursor positions and nearest-point lookup. After a
 * vertical drag it recomputes the probability density and marks the project modified.
 */
using MiriLia.Modules.Plotter;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Utility = MiriLia.NsModules.ResourceDictionaries.Utility;
using MiriLia.Modules.View;

namespace MiriLia.NsModules.View
{
    public abstract class ScottPlotStatistic : ScottPlott
    {
        /// <summary>
        /// Most recently added scatter; FirstValueOffsetx reads its smallest x, or 0 when nothing
        /// is plotted.
        /// </summary>
        protected ScatterPlot _scatter;
        protected Dictionary<string, ScatterPlot> _scatterList = new Dictionary<string, ScatterPlot>();
        private Dictionary<string, Color> _colori = new Dictionary<string, Color>();
        protected List<AnalisiStatisticaResult> _analisi;
        private string _idStatisticaCursor;
        /// <summary>
        /// Width of one class, copied from ClassRange and used to print a vertical cursor as the
        /// interval it covers.
        /// </summary>
        protected double _classWidth;

        public Dictionary<string, AnalisiStatisticaResult> Statistiche { get; private set; } = new Dictionary<string, AnalisiStatisticaResult>();

        protected override double FirstValueOffsetx
        {
            get => _scatter?.Xs.Min() ?? 0;
        }

        public AnalisiStatisticaResult CursorAnalisi { get; protected set; }

        public ScottPlotStatistic(ScottPlot.WpfPlot control, MainPlotControl window, List<AnalisiStatisticaResult> analisi, string docId = "")
            : base(control, window, docId)
        {
            if (analisi != null)
            {
                // Only the last analysis supplies the cursors; with a null list _analisi stays
                // null.
                CursorAnalisi = analisi.LastOrDefault();
                _cursori = CursorAnalisi?.Cursors.OfType<CursorBase>().ToList();
                _analisi = analisi;
            }
        }

        public virtual void Statistica(AnalisiStatisticaResult stat, MainWindowViewModel mainVM)
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                // Results without entries draw nothing and are not recorded in Statistiche.
                if (stat.Entries?.Count > 0)
                {
                    var misura = Misura.MisureConDettaglio(mainVM.SelectedDocument?.Misure?.ToList())?.FirstOrDefault(m => (m.Id == stat.Parameters?.IdMisura));

                    SetColor(stat);

                    _xs = stat.Entries.Keys.Select(s => (double)s).ToArray();
                    _ys = stat.Entries.Values.Select(v => (double)v).ToArray();

                    // A line weight of 0 is drawn as 1.
                    var lw = stat.LineWeight[0] != 0 ? stat.LineWeight[0] : 1;
                    _scatter = PlotCtl.AddScatterStep(_xs, _ys, stat.Color[0], lw, stat.Name);

                    _classWidth = (double)stat.ClassRange;
                    // A duplicate stat.Id makes Add throw after the scatter is already on the
                    // plot; the catch below logs it and the remaining steps of this call are
                    // skipped.
                    _scatterList.Add(stat.Id, _scatter);
                    PlotCtl.XAxis.Label(string.Format(Utility.LoadString("AnalisiStatisticaClassiLabel"), $"{stat.ClassRange:N1} {misura?.UnitàDiMisuraPesata}"));

                    // The x range is the first and last key in the order Entries enumerates them,
                    // and the y range always starts at 0.
                    _minX = _xs[0];
                    _maxX = _xs.Last();
                    _minY = 0;

                    // Cumulative probability goes on the secondary y axis, dashed and fixed to 0
                    // to 100 percent.
                    if (stat.Type == StatisticType.ProbabilitàCumulativa)
                    {
                        _scatter.LineStyle = LineStyle.Dash;
                        _scatter.YAxisIndex = 1;
                        Control.Plot.YAxis2.Ticks(true);
                        PlotCtl.YAxis2.Label(Utility.LoadString("ProbCumulativaPercLabel"), stat.Color[0]);
                        _maxY = 100;
                        PlotCtl.XAxis.SetBoundary(_minX, _maxX);
                        PlotCtl.YAxis2.SetBoundary(_minY, _maxY);
                    }
                    else
                    {
                        string yLabel = GetYLabel(stat);
                        PlotCtl.YAxis.Label(yLabel, stat.Color[0]);
                        this.SetLabelFontSize(yLabel, 0, true);

                        // The top is one unit above the highest value, widened to the current
                        // outer boundary when that is finite so earlier results stay inside; e.g.
                        // a maximum of 12 gives 13, but an existing boundary of 20 keeps 20.
                        _maxY = _ys.Max() + 1;
                        if (!double.IsNaN(PlotCtl.YAxis.Dims.OuterBoundaryMax) && !double.IsInfinity(PlotCtl.YAxis.Dims.OuterBoundaryMax))
                        {
                            _maxY = Math.Max(PlotCtl.YAxis.Dims.OuterBoundaryMax, _maxY);
                        }

                        PlotCtl.XAxis.SetBoundary(_minX, _maxX);
                        PlotCtl.YAxis.SetBoundary(_minY, _maxY);
                        PlotCtl.YAxis.Dims.SetAxis(_minY, _maxY);
                    }

                    if (stat.HasTimeScale)
                    {
                        Control.Plot.XAxis.DateTimeFormat(true);
                    }

                    Statistiche.Add(stat.Id, stat);

                    Control.Plot.SetAxisLimitsX(_minX, _maxX, 0);
                    ViewCursors();
                    PlotCtl.Legend(true, Alignment.UpperCenter);
                    PlotCtl.Title(misura?.Name, true);
                    Control.Render();
                }
            }
            catch (Exception error)
            {
                BaseLogged.log.Error(error);
            }

            BaseLogged.log.Debug("End");
        }

        internal virtual void ShowHide(string id, bool show)
        {
            if (_scatterList.ContainsKey(id))
            {
                _scatterList[id].IsVisible = show;
                Control.Render();
            }
        }

        public override string CursorPositionFormatter(string id, bool vertical, double arg)
        {
            // Horizontal cursors show their value with five decimals for the weighted unit and one
            // decimal otherwise.
            var posX = !vertical ? arg.ToString(_mainVM?.VistaAttiva?.UnitàDiMisura == UnitàDiMisura.Pesata ? "N5" : "N1") : DateTime.FromOADate(arg).ToString("dd/MM/yyyy HH:mm:ss,fff");
            // A vertical cursor is shown as the class around it: with class width 5 at position
            // 50, cursor 1 prints "S1: 47.5 - 52.5".
            return vertical ? $"S{id}: {(arg - (_classWidth / 2)):N1} - {(arg + (_classWidth / 2)):N1}" : $"S{id}: {posX:N1}";
        }

        internal override List<Bitmap> GetBitmap(PlotSorgentiControl sorgentiControl, bool withCursor)
        {
            return base.GetBitmap(null, withCursor);
        }

        public void Reset()
        {
            // Restores the stored limits on the primary axes and the same y range on the secondary
            // axis used by cumulative curves.
            PlotCtl.SetAxisLimits(_minX, _maxX, _minY, _maxY);
            PlotCtl.SetAxisLimits(yMin: _minY, yMax: _maxY, yAxisIndex: 1);
            Control.Render();
        }

        public override void Refresh()
        {
            // The colour table on PlotBase, the local colours, the results and both cursor sets
            // are cleared so Statistica can add each id again without a duplicate key; nothing is
            // replotted while _mainVM is null.
            PlotCtl.Clear();
            _scatterList.Clear();
            PlotBase._signalsColor.Clear();
            _colori.Clear();
            Statistiche.Clear();
            VerticalCursors.Clear();
            HorizontalCursors.Clear();
            foreach (var a in _analisi)
            {
                if (_mainVM != null)
                {
                    this.Statistica(a, _mainVM);
                }
            }
        }

        public virtual void RefreshCursorPosition(int key, bool vertical)
        {
            // Re-runs the drag handling for an existing cursor; vertical refreshes pass isModified
            // as false.
            if (vertical && VerticalCursors.ContainsKey(key)) { VLineDragged(key, false); }
            if (!vertical && HorizontalCursors.ContainsKey(key)) { HLineDragged(key); }
        }

        private void SetColor(AnalisiStatisticaResult stat)
        {
            // The detail view of a distribution always draws in black.
            if (this is ScottPlotStatisticDistribution scottPlotStatisticDistribution &&
                scottPlotStatisticDistribution.IsDettaglio)
            {
                stat.Color[0] = Color.Black;
            }
            else if (stat.Color[0] == Color.Empty || stat.Color[0] == Color.Transparent)
            {
                // An empty colour takes the next colour from the colour manager, while a
                // transparent one is kept.
                stat.Color[0] = stat.Color[0] != Color.Empty
                ? stat.Color[0]
                : PlotBase._colorManagerPlot.NextColour();
            }

            // The name-to-colour map stores the colour before opacity is applied, replacing any
            // earlier entry for the same name.
            if (this._colori.ContainsKey(stat.Name))
                this._colori[stat.Name] = stat.Color[0];
            else
                this._colori.Add(stat.Name, stat.Color[0]);

            // Opacity is applied only for values 1 to 254; 0 and 255 leave the colour as it is.
            if (0 < stat.Opacity[0] && stat.Opacity[0] < 255)
            {
                stat.Color[0] = Color.FromArgb(stat.Opacity[0], stat.Color[0]);
            }
        }

        /// <summary>
        /// Only probability density and level percentiles get a label; every other type gets an
        /// empty string.
        /// </summary>
        private string GetYLabel(AnalisiStatisticaResult stat)
        {
            string yLable = string.Empty;
            switch (stat.Type)
            {
                case StatisticType.DensitàDiProbabilità:
                    yLable = Utility.LoadString("DistProbPercLabel");
                    break;

                case StatisticType.PercentileDeiLivelli:
                    yLable = Utility.LoadString("LivelliPercentiliLabel");
                    break;

                case StatisticType.SpettroTemporale:
                    break;
            }

            return yLable;
        }

        protected void ViewCursors()
        {
            if (this._cursori != null)
                foreach (var c in this._cursori)
                {
                    if (c.Type == CursorType.V)
                    {
                        // A cursor without a double PositionX starts at the centre of the x axis.
                        this.ViewVerticalCursor(true, c.Id,
                            c.PositionX is double ? (c.PositionX as double?).GetValueOrDefault() : PlotCtl.XAxis.Dims.Center);
                    }
                    else
                    {
                        this.ViewHorizontalCursor(true, c.Id, c.PositionY);
                    }
                }
        }

        protected override int ViewVerticalCursor(bool show, int id = -1, object objInitialPosition = null, Color? color = null, bool enableDrag = true)
        {
            var key = base.ViewVerticalCursor(show, id, objInitialPosition, color, enableDrag);
            if (VerticalCursors.ContainsKey(key))
            {
                // The snap is built from _xs, the x values of the most recent Statistica call.
                VerticalCursors[key].Line.DragSnap = new VerticalSnap(_xs);
            }
            return key;
        }


        protected abstract override double GetVCursorDefPositionX(object objInitialPosition);

        protected abstract override double GetHCursorDefPositionY(double? initialPosition);

        protected override void VLineDragged(int key, bool isModified = true, string vistaId = null)
        {
            base.VLineDragged(key, isModified);
        }
    }

    public class ScottPlotStatisticDistribution : ScottPlotStatistic
    {
        public bool IsDettaglio { get; set; }
        protected override double FirstValueOffsetx
        {
            get => _scatter?.Xs.Min() ?? 0;
        }

        public ScottPlotStatisticDistribution(ScottPlot.WpfPlot control, MainPlotControl window, List<AnalisiStatisticaResult> analisi, string docId = "", bool isDettaglio = false)
            : base(control, window, analisi, docId)
        {
            this.IsDettaglio = isDettaglio;
        }

        protected override double GetVCursorDefPositionX(object objInitialPosition)
        {
            // A null position gives 0 and any other value is used as given, except
            // double.MinValue, which asks for a default spot.
            double pos = 0;
            if (objInitialPosition != null)
            {
                var def = (double)objInitialPosition;
                pos = def == double.MinValue ? FirstValueOffsetx : def;
                if (!Control.Plot.XAxis.Dims.IsNan && def == double.MinValue)
                {
                    // With valid axis dimensions, each default cursor is placed 10 pixels per
                    // existing cursor from the axis minimum: minimum 30, 0.1 units per pixel and 2
                    // cursors give 32; otherwise FirstValueOffsetx is used.
                    pos = Control.Plot.XAxis.Dims.Min + Control.Plot.XAxis.Dims.UnitsPerPx * 10 * VerticalCursors.Count;
                }
            }

            return pos;
        }

        protected override double GetHCursorDefPositionY(double? initialPosition)
        {
            // Without a position a horizontal cursor starts at the centre of the y axis.
            return initialPosition ?? PlotCtl.YAxis.Dims.Center;
        }

        protected override List<MiriLia.NsUtility.GraphicPoint> GetPointNearestX(int key, out int pointPrecisionX)
        {
            pointPrecisionX = 0;
            var points = new List<GraphicPoint>();
            foreach (var s in _scatterList)
            {
                // A scatter's nearest point counts only when it lies within one average point
                // spacing of the cursor: a span of 100 with 20 points accepts points up to 5 units
                // away.
                var point = s.Value.GetPointNearestX(VerticalCursors[key].X);
                var name = TabProjectRisultatiVM.GetStatisticParameterName(s.Value.Label);
                if (!Control.Plot.XAxis.Dims.IsNan && VerticalCursors[key].X - Control.Plot.XAxis.Dims.Span / s.Value.PointCount <= point.x &&
                    point.x <= VerticalCursors[key].X + Control.Plot.XAxis.Dims.Span / s.Value.PointCount)
                {
                    points.Add(new GraphicPoint(point.x, point.y, point.index, name, -1));
                }
            }
            return points;
        }
        /// <summary>
        /// Set while a vertical drag is being handled; a nested call in that time returns at once,
        /// and finally clears the flag even if the recomputation throws.
        /// </summary>
        private bool _onDraggedManager;
        protected override void VLineDragged(int key, bool isModified = true, string vistaId = null)
        {
            if (!this._onDraggedManager)
            {
                this._onDraggedManager = true;
                try
                {
                    base.VLineDragged(key, isModified);
                    // After the cursor moves, the probability density is recomputed from all
                    // analyses and the statistic cursors, and the project is marked as modified.
                    this._window.ViewModel.TabRisultati.ComandiAnalisi.DensitàProbabilità(this._analisi, this._cursori.OfType<CursorStatistic>().ToList());
                    this._window.ViewModel.CurrentProject.Status = ModifyStatus.Modificato;
                }
                finally
                {
                    this._onDraggedManager = false;
                }
            }
        }
    }
}
