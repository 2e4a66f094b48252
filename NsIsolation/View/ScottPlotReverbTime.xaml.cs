/*
 * Plots one frequency band of a level-versus-time history and overlays a reverberation decay
 * analysis on it. The overlay has reference lines and shaded spans for the start and dynamic-range
 * levels, two draggable vertical edges bounding the fitted interval, a red regression decay line
 * with a T60 crosshair and draggable marker, and noise-floor spans. TimeHistory extracts the band
 * column and draws it. The public DrawDecayLine builds the edges and reference graphics from the
 * analysis sectors, then calls the range overload, which filters the samples between the edges,
 * fits a line and hands it to PlotDecayLine. Dragging an edge or the T60 marker, or
 * right-clicking, moves the edges and refits. The flags _onCursorMoving, _aggiornaTabellaWhenIdle
 * and _onDragged defer table updates and axis rescaling until the left mouse button is released.
 */
using MiriLia.Modules.Plotter;
using MiriLia.Modules.View;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Export;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsModules.View;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;
using ScottPlot.Control;
using ScottPlot.Plottable;
using ScottPlot.Ticks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using TimeSpan = System.TimeSpan;
using Cursor = MiriLia.NsModules.Db.Cursor;
using CursorType = MiriLia.NsModules.Db.CursorType;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Each field below holds the graphic currently on the plot for the active decay, so a redraw
    /// can remove the previous instance before adding a new one.
    /// </summary>
    internal class ScottPlotReverbTime : ScottPlotMisura, NsIsolation.ViewModel.IPlotterReverberationTime
    {
        /// <summary>
        /// The two Y readings kept on each edge cursor: Level is the series value at the cursor,
        /// and L# is the reference level passed in (top for the left edge, bottom for the right
        /// one).
        /// </summary>
        private const string PARAMETER_LEVEL = "Level";
        private const string PARAMETER_INTERCEPT = "L#";

        /// <summary>
        /// Supplies the band lists and the selected band, and receives the computed reverberation
        /// time and quality indexes.
        /// </summary>
        private ReverbTableVM _table;
        /// <summary>
        /// Full multi-band history, kept so Refresh can redraw it.
        /// </summary>
        private TimeHistory? _serie;
        /// <summary>
        /// Single-band copy of _serie; its Name, suffixed with the band index, is the key used for
        /// this band in the time plot's LastDinamicaPosition.
        /// </summary>
        private TimeHistory? _serieBanda;
        private Crosshair? _chT60;
        private NsVerticalLine? _rightEdge;
        private NsVerticalLine? _leftEdge;
        private HLine? _hMax;
        private HLine? _hBottom;
        private MarkerPlot? _markerTop;
        private MarkerPlot? _markerBottom;
        private DraggableMarkerPlot? _marker60;
        private ScatterPlot? _decayLine;
        private Annotation? _correlazione;
        /// <summary>
        /// Start level in dB; the range DrawDecayLine overwrites it with the series value at the
        /// left edge, and UpdateDecaySectors resets it to Valori.Start.
        /// </summary>
        private double _top;
        /// <summary>
        /// Level in dB of the selected dynamic range, read from DinamicaValue.
        /// </summary>
        private double _bottom;
        /// <summary>
        /// Level at which T60 is read; it is passed by reference to the regression, which can
        /// change it.
        /// </summary>
        private double _T60val;
        private double _rightVal;
        private Decadimento _decadimento;
        private SignalPlot? _reverberation;
        private VSpan? _spanBottom;
        private VSpan? _spanTop;
        private HSpan? _spanSamples;
        private NsCursor? _leftCursor;
        private NsCursor? _rightCursor;
        /// <summary>
        /// _thId and _parameter identify the drawn series so Refresh and RefreshTimeHistory can
        /// replace it in Signals.
        /// </summary>
        private string _thId = String.Empty;
        private string _parameter = String.Empty;
        private ReverbTimePlotVM _timePlot;
        /// <summary>
        /// Set while the T60 marker is dragged and consumed by Control_MouseLeftButtonUp, which
        /// then does the full refit.
        /// </summary>
        private bool _onDragged;
        private bool _showDifferentialTicks = true;
        /// <summary>
        /// -1 means "use the table's current selection"; TimeHistoryMulti sets both indexes, and
        /// nothing here resets them.
        /// </summary>
        private int _bandSelectedIndex = -1;
        private int _viewBandSelectedIndex = -1;
        private ReverbMultiDecayVM? _multiDecayVM;
        /// <summary>
        /// Noise-floor graphics added by DrawFondo; ClearDecayLine removes and empties them on
        /// every refit.
        /// </summary>
        private List<IPlottable> _clearablePlots = new List<IPlottable>();
        private SettoriDecadimento _dinamicaCurrent;
        /// <summary>
        /// True while an edge drag handler runs; it stops PlotDecayLine from updating the table and
        /// SetAxis from rescaling mid-drag.
        /// </summary>
        private bool _onCursorMoving;
        /// <summary>
        /// Raised by edge drags so that LeftButtonUp does the deferred table update and axis
        /// rescale once the mouse is released.
        /// </summary>
        private bool _aggiornaTabellaWhenIdle;
        /// <summary>
        /// External gate checked by AggiornaTabella before any result is written to the table.
        /// </summary>
        public bool CanUpdateTable { get; set; } = true;

        /// <summary>
        /// _timePlot is set only when there is an active analysis; without it the sector-based
        /// DrawDecayLine draws nothing, and the range overload exits at its first check.
        /// </summary>
        public ScottPlotReverbTime(object control, object objWindow, ReverbTableVM table, string docId = "", ReverbMultiDecayVM? reverbMultiDecayVM = null) : base(control, objWindow, docId)
        {
            _table = table;

            if (table.MainVM.AnalisiAttiva != null)
            {
                _timePlot = table.MainVM.AnalisiAttiva.Reverberation.TimePlot;
            }

            // Completes the T60 marker drag on release.
            Control.MouseLeftButtonUp += Control_MouseLeftButtonUp;

            _multiDecayVM = reverbMultiDecayVM;

            // Right click moves one of the edges, as handled in Control_MouseRightButtonDown.
            this.Control.MouseRightButtonDown += Control_MouseRightButtonDown;
        }

        public double ReverberationTime { get; protected set; }
        public IntervalloDateTime ReverberationInterval { get; protected set; }
        public RettaDiDecadimento DecayLine { get; protected set; }

        /// <summary>
        /// Entry for multi-decay views: it pins the band index for this instance, and the column
        /// read is offset by the table's FirstBandIndex. For example, band 2 with FirstBandIndex 5
        /// reads column 7, while the legend label still uses Bands[2]. It then draws with
        /// clear=true, line weight 1 and offset zero.
        /// </summary>
        public (int, Color?) TimeHistoryMulti(TimeHistory th, string id, string parameter, List<Cursor>? cursori, double sampleFreq, UnitàDiMisura um, Color? misuraColor, int bandSelectedIndex)
        {
            _bandSelectedIndex = bandSelectedIndex;
            _viewBandSelectedIndex = bandSelectedIndex + _table.FirstBandIndex;
            return TimeHistory(th, id, parameter, cursori, sampleFreq, um, true, misuraColor, null, 1, null, false, false, true);
        }

        /// <summary>
        /// Draws only the selected band as a new single-column series. It returns the base class's
        /// nearest-cursor tuple, or (-1, misuraColor) when nothing is drawn or an exception is
        /// logged.
        /// </summary>
        public override (int, Color?) TimeHistory(TimeHistory th, string id, String parameter, List<Cursor>? cursori, double sampleFreq, UnitàDiMisura um, bool clear = true, Color? misuraColor = null, string? bandLabel = null, int lineWeight = 1, string? bandLabelY = null, bool showPuntiValore = false, bool preserveZoom = false, bool offestZero = true, bool cursorSemiWidth = false)
        {
            (int nearest, Color? color) selectedCursor = (-1, misuraColor);

            // bandSelected indexes the table's Bands for the legend; viewBandSelected indexes the
            // value columns of the series.
            int bandSelected = _bandSelectedIndex == -1 ? _table.BandSelected : _bandSelectedIndex;
            int viewBandSelected = _viewBandSelectedIndex == -1 ? _table.ViewBandSelected : _viewBandSelectedIndex;

            try
            {
                if (th?.Count > 0)
                {
                    // The band column must exist, unless the series has a single column.
                    if ((0 <= viewBandSelected && viewBandSelected < th.Values[0].Length) || th.Values[0].Length == 1)
                    {
                        _serie = th;
                        _thId = id;
                        _parameter = parameter;

                        _parameter = parameter;

                        // The "_7"-style suffix keeps each band's stored edge positions separate
                        // in LastDinamicaPosition.
                        _serieBanda = new TimeHistory(th, viewBandSelected);
                        _serieBanda.Name += $"_{viewBandSelected}";

                        String legendLabel = new FrequencyBand(_table.Bands[bandSelected], true).Code + $"({parameter})";

                        // preserveZoom is always passed as false here, and the colour defaults to
                        // black.
                        selectedCursor = base.TimeHistory(_serieBanda, id, legendLabel, cursori, sampleFreq, um, clear, misuraColor ?? Color.Black, bandLabel, lineWeight, bandLabelY, showPuntiValore, false, offestZero, cursorSemiWidth);
                        // SetAxis does nothing until a decay has been set, so the first draw keeps
                        // the base class's axes.
                        SetAxis();

                        // User-configured time and dB ranges from the project replace the
                        // automatic limits, unless the time axis setting is collapsed.
                        if (_timePlot?.MainVM?.CurrentProject?.Config != null && !_timePlot.MainVM.CurrentProject.Config.AxisSettings.ReverberationSettings.AscissaTempo.Collapsed)
                        {
                            SetAxisX(_timePlot.MainVM.CurrentProject.Config.AxisSettings.ReverberationSettings.AscissaTempo);
                            SetAxisY(_timePlot.MainVM.CurrentProject.Config.AxisSettings.ReverberationSettings.AmpiezzadB);
                        }
                        Control.Render(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller receives the default tuple.
                BaseLogged.log.Error(ex);
            }
            return selectedCursor;
        }

        /// <summary>
        /// Redraws the stored series from scratch, then asks the table to apply the dynamic range
        /// again, and reapplies the axes afterwards.
        /// </summary>
        public override void Refresh()
        {
            if (_serie != null && Signals.ContainsKey(_thId))
            {
                Signals.Remove(_thId);
                // The series Period is passed as the sample-frequency argument, and the unit is
                // fixed to dB.
                TimeHistory(_serie, _thId, _parameter, null, _serie.Period, UnitàDiMisura.dB, true, null);
                Control?.Render(false);
                _table.ChangeDinamica(false, false);
                SetAxis();
            }
        }

        /// <summary>
        /// Replaces the drawn series; the id doubles as the parameter shown in the legend.
        /// </summary>
        public override void RefreshTimeHistory(string id, TimeHistory newTh, UnitàDiMisura um, bool render = true)
        {
            if (Signals.ContainsKey(id))
            {
                Signals.Remove(id);
            }

            _serie = newTh;
            _thId = id;
            _parameter = id;

            TimeHistory(_serie, _thId, _parameter, null, _serie.Period, um, true, null);
        }

        /// <summary>
        /// Draws the whole decay analysis: plateau, edges and the fitted line for the chosen
        /// dynamic range, then the noise-floor spans, then axes. The noise floor is drawn after the
        /// inner DrawDecayLine because that call clears _clearablePlots through ClearDecayLine,
        /// which would remove anything drawn earlier.
        /// </summary>
        public void DrawDecayLine(Decadimento decadimento, SettoriDecadimento dinamica, bool showAnnotations = true, bool refreshTable = true)
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                if (decadimento?.Valori.Settori?.Count > 0)
                {
                    _decadimento = decadimento;

                    var rilevamentoRumore = decadimento.Valori.Settori
                           .GetValueOrDefault(SettoriDecadimento.RumoreInizioRilevamento);

                    var plateau = decadimento.Valori.Settori.GetValueOrDefault(SettoriDecadimento.Plateau);
                    if (plateau != null)
                    {
                        DrawPlateau(plateau);
                    }

                    // May be null when the analysis has no sector for this dynamic range; the
                    // inner call then draws the edges and reference lines but fits no line.
                    var decay = decadimento.Valori.Settori.GetValueOrDefault(dinamica);

                    DrawDecayLine(decay, dinamica, decadimento, showAnnotations, refreshTable);

                    IntervalloDateTime rilevamentoRumoreFineFadeUp = decadimento.Valori.Settori
                        .GetValueOrDefault(SettoriDecadimento.RumoreFineFadeUp);

                    if (rilevamentoRumoreFineFadeUp != null)
                    {
                        DrawFondo(rilevamentoRumoreFineFadeUp, decadimento.Valori.Scarto);
                    }

                    if (rilevamentoRumore != null)
                    {
                        DrawFondo(rilevamentoRumore, decadimento.Valori.Scarto);
                    }
                    SetAxis();

                    Control.Render(false);
                }
                else if (decadimento?.DecayLine.Count > 0)
                {
                    DrawDecayLine(null, dinamica, decadimento, showAnnotations, refreshTable);
                    SetAxis();
                    Control.Render(false);
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Zooms the time axis from the end of the Decadimento sector (or the current minimum) to
        /// 10% past the T60 marker, falling back to the interval end. X values are OLE Automation
        /// dates of times based at zero, so the 1.1 factor stretches the range measured from zero.
        /// </summary>
        public void ZoomDecay()
        {
            if (_decadimento?.Valori.Settori?.Count > 0)
            {
                var dec = _decadimento.Valori.Settori.GetValueOrDefault(SettoriDecadimento.Decadimento);
                var oad = PlotCtl.GetAxisLimits();

                double xmin = dec != null ? dec.End.ToOADate() : oad.XMin;
                double xMax = (_marker60?.X ?? _decadimento.Intervallo.End.ToOADate()) * 1.1;

                PlotCtl.XAxis.LockLimits(false);
                PlotCtl.SetAxisLimitsX(xmin, xMax);
                PlotCtl.XAxis.LockLimits(true);
                Control?.Render(false);
            }
        }

        /// <summary>
        /// The reverberation curve is added as a signal whose sample period is Period milliseconds,
        /// converted to microseconds.
        /// </summary>
        public void ShowReverberation(bool show, TimeHistory reverberation)
        {
            if (show && reverberation?.Count > 0)
            {
                _reverberation = PlotCtl.AddSignal(reverberation.FirstValues.ToArray(), GetSampleRate(reverberation, TimeSpan.FromMicroseconds(reverberation.Period * 1000)));
            }
            else if (!show && _reverberation != null)
            {
                // The field keeps the removed plottable, so the render below still runs.
                PlotCtl.Remove(_reverberation);
            }

            if (_reverberation != null)
            {
                Control.Render(false);
            }
        }

        /// <summary>
        /// Switches the Y axis between labelled analysis levels and automatic ticks; SetAxis
        /// applies the choice.
        /// </summary>
        public void ShowDifferentialTicks(bool differentialTicks)
        {
            _showDifferentialTicks = differentialTicks;
            SetAxis();
        }

        /// <summary>
        /// Interval values are seconds measured from the current X minimum. For example, a minimum
        /// at 0.5 s with an interval of 0–2 gives an axis of 0.5–2.5 s. The axis is unlocked only
        /// for the change and locked again so the range stays fixed.
        /// </summary>
        public override void SetAxisX(Intervallo<double> intervallo)
        {
            double start, end;

            DateTime date = DateTime.FromOADate((PlotCtl as ScottPlot.Plot)?.XAxis?.Dims?.Min ?? 0);

            date = date.AddSeconds(intervallo.Start);
            start = date.ToOADate();

            date = DateTime.FromOADate((PlotCtl as ScottPlot.Plot)?.XAxis?.Dims?.Min ?? 0);
            date = date.AddSeconds(intervallo.End);
            end = date.ToOADate();
            PlotCtl.XAxis.LockLimits(false);
            PlotCtl.XAxis.Dims.SetAxis((float)start, (float)end);
            PlotCtl.XAxis.LockLimits(true);

            Control.Render(false);
        }

        /// <summary>
        /// Applies the interval directly as dB limits, with the same unlock/lock pattern as
        /// SetAxisX.
        /// </summary>
        public override void SetAxisY(Intervallo<double> intervallo)
        {
            PlotCtl.YAxis.LockLimits(false);

            PlotCtl.YAxis.Dims.SetAxis((float)intervallo.Start, (float)intervallo.End);

            PlotCtl.YAxis.LockLimits(true);

            Control.Render(false);
        }

        /// <summary>
        /// Fixed pixel padding for the compact layout; MaximizePlot restores a 50 px top margin.
        /// </summary>
        public void MinimizePlot()
        {
            PlotCtl.ManualDataArea(new ScottPlot.PixelPadding(45, 5, 20, 10));
            PlotCtl.Layout(default, default, 0f, default, 5);
        }

        public void MaximizePlot()
        {
            PlotCtl.ManualDataArea(new ScottPlot.PixelPadding(50, 5, 50, 10));
        }

        /// <summary>
        /// Lets another view move both edges, then refits over the Decadimento sector; it does
        /// nothing before the edges exist.
        /// </summary>
        public void PosizionaEdges(double x0, double x1)
        {
            if (_leftEdge != null && _rightEdge != null)
            {
                _leftEdge.X = x0;
                _rightEdge.X = x1;
                DrawDecayLine(x0, x1, SettoriDecadimento.Decadimento);
                this.Control.Render(false);
            }
        }

        #region Private Methods

        /// <summary>
        /// Builds the edges, cursors, reference lines and shaded spans for one dynamic range, then
        /// fits the line if a decay sector is given. All of this needs the dynamic range to have a
        /// level in DinamicaValue and a time plot to be set.
        /// </summary>
        private void DrawDecayLine(IntervalloDateTime decay, SettoriDecadimento dinamica, Decadimento decadimento, bool showAnnotations = true, bool refreshTable = true)
        {
            _top = decadimento.Valori.Start;
            _dinamicaCurrent = dinamica;

            if (decadimento.Valori.DinamicaValue.ContainsKey(dinamica) && _timePlot != null)
            {
                //Dinamica value in dB
                _bottom = decadimento.Valori.DinamicaValue[dinamica];
                // Cursor ids 100 and 101 are the left and right edge cursors; existing ones are
                // reused, otherwise SetCursor creates them.
                var ncSource = _table.MainVM.TabCursori.VerticalNsCursors.FirstOrDefault(nc => nc.Id == 100);

                if (decay != null)
                {
                    _timePlot.DecayStart = decay.Start.ToOADate();
                }

                string? dinKey = _serieBanda?.Name;
                // Returns the stored left/right edge positions for this band; only the right one
                // (Item2) is used below, while the left edge comes from DecayStart.
                var edgesLeftRight = _timePlot.SetLastDinamicaPosition(dinamica, dinKey, decadimento, decay, -1, -1);

                if (_hMax != null)
                {
                    PlotCtl.Remove(_hMax);
                }

                _hMax = PlotCtl.AddHorizontalLine(_top, Color.Orange);

                if (_hBottom != null)
                {
                    PlotCtl.Remove(_hBottom);
                }

                _hBottom = PlotCtl.AddHorizontalLine(_bottom, Color.Azure);

                _T60val = decadimento.Valori.T60Rev;

                if (_spanBottom != null)
                {
                    PlotCtl.Remove(_spanBottom);
                }
                
                // Green span from 0 up to the dynamic-range level and pink span from the start
                // level up to 1000. MoveFirst puts both behind the series.
                _spanBottom = PlotCtl.AddVerticalSpan(0, _bottom, Color.FromArgb(64, Color.LightGreen));
                PlotCtl.MoveFirst(_spanBottom);

                if (_spanTop != null)
                {
                    PlotCtl.Remove(_spanTop);
                }

                _spanTop = PlotCtl.AddVerticalSpan(_top, 1000, Color.FromArgb(64, Color.LightPink));
                PlotCtl.MoveFirst(_spanTop);

                if (_leftEdge?.Line != null)
                {
                    PlotCtl.Remove(_leftEdge.Line);
                }

                _leftEdge = SetEdge(1, _timePlot.DecayStart, Color.DarkGreen, 2, LeftEdgeDragged, dinamica);
                _leftCursor = SetCursor(ncSource, 100, _timePlot.DecayStart, "Left");

                if (_rightEdge?.Line != null)
                {
                    PlotCtl.Remove(_rightEdge.Line);
                }

                // Half the sample spacing, e.g. samples 0.01 apart give 0.005; the right edge is
                // placed that far past its stored position.
                double semiWidth = _xs?.Length > 1 ? (_xs[1] - _xs[0]) / 2 : 0;

                double timeSpanEnd = edgesLeftRight.Item2 + semiWidth;
                _rightEdge = SetEdge(0, timeSpanEnd, Color.DarkRed, 1, RightEdgeDragged, dinamica);

                var ncSource2 = _table.MainVM.TabCursori.VerticalNsCursors.FirstOrDefault(nc => nc.Id == 101);

                _rightCursor = SetCursor(ncSource2, 101, _rightEdge.X, "Right");

                if (_spanSamples != null)
                {
                    PlotCtl.Remove(_spanSamples);
                }

                // White band between the edges marks the samples used by the fit.
                _spanSamples = PlotCtl.AddHorizontalSpan(_leftEdge.X, _rightEdge.X, Color.White);

                // The span just added is last in the list; moving it to just after _spanBottom
                // draws it behind the series but above the green span.
                var allPlots = PlotCtl.GetPlottables().ToList();
                int index = allPlots.IndexOf(_spanBottom);
                PlotCtl.Move(allPlots.Count - 1, index + 1);

                if (decay != null)
                {
                    // Decays loaded from an attachment reuse their stored line instead of a new
                    // regression, which also disables the table refresh in the range overload.
                    RettaDiDecadimento? line = decadimento.FromAttachment ? decadimento.DecayLine.FirstOrDefault().Value : null;
                    DrawDecayLine(_timePlot.DecayStart, timeSpanEnd, dinamica, true, showAnnotations, refreshTable, line);
                }
            }
        }

        /// <summary>
        /// Returns the given cursor unchanged, or creates a time cursor at position with intercept
        /// and level Y readings and a time mask, registering it on this plot. The result is null if
        /// the cursor tab returns none.
        /// </summary>
        private NsCursor SetCursor(NsCursor? cursor, int id, double position, String name)
        {
            var cs = cursor;

            if (cs == null)
            {
                cs = _table.MainVM.TabCursori.AddCursor(new Cursor(id, CursorType.Time, DateTime.FromOADate(position), 0, name, false, false), null);
                if (cs != null)
                {
                    cs.PositionsY = new ObservableCollection<CursorPosition>() { new CursorPosition(PARAMETER_INTERCEPT, 0, true, -1), new CursorPosition(PARAMETER_LEVEL, 0, true, -1) };
                    cs.Mask = ResourceDictionaries.Utility.LoadString("StringFormatTimeTime");

                    if (cs.Internal is Cursor tmp)
                    {
                        AddCursor(tmp);
                    }
                }
            }

            return cs;
        }
        
        /// <summary>
        /// index 1 is the left edge and 0 the right one. Labels show elapsed time from zero, edges
        /// snap to the sample grid _xs, and dragging is allowed only for the Decadimento sector.
        /// </summary>
        private NsVerticalLine SetEdge(int index, double position, Color color, float width, EventHandler dragged, SettoriDecadimento dinamica)
        {
            NsVerticalLine edge = new(PlotCtl.AddVerticalLine(position, color, width), index, this)
            { 
                PositionLabel = true, 
                Line =  { 
                    PositionFormatter = x => GetLabelTimeFromLeft(x, 0)
                },
                DragEnabled = dinamica == SettoriDecadimento.Decadimento
            };
            edge.Line.Dragged += dragged;
            edge.Line.DragSnap = new VerticalSnap(_xs, true);

            return edge;
        }

        /// <summary>
        /// Fits and draws the decay line between two x positions. It needs a time plot, a band
        /// series, a valid band and a stored position for this band and dynamic range. The previous
        /// line and graphics are cleared first; if no samples fall between the edges, DecayLine
        /// keeps the provisional two-point line and nothing is drawn.
        /// </summary>
        private void DrawDecayLine(double left, double right, SettoriDecadimento dinamica, bool updateMarker60 = true, bool showAnnotations = true, bool refreshTable = true, RettaDiDecadimento? forcedLine = null, bool preserveZoom = true)
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                if (_timePlot != null && _serieBanda != null && 0 <= _timePlot.Table.BandSelected && _timePlot.Table.BandSelected < _timePlot.Bands.Count)
                {
                    if (_timePlot.LastDinamicaPosition.GetValueOrDefault(dinamica)?.ContainsKey(_serieBanda.Name) ?? false)
                    {
                        int bandSelected = _timePlot.Table.BandSelected;

                        ClearDecayLine(updateMarker60);

                        // The top of the line is the series level at the first sample at or after
                        // the left edge.
                        _top = GetValueByPosition(left);

                        _rightVal = GetValueByPosition(right);

                        // Skips the fit when the stored right position equals the decay start or
                        // the start and bottom levels coincide, which would give a degenerate
                        // line.
                        if (_timePlot.LastDinamicaPosition[dinamica][_serieBanda.Name].Item2 - _timePlot.DecayStart != 0 && (_bottom - _top) != 0)
                        {
                            // Provisional line through (left, top) and (right, bottom), replaced
                            // below once samples are available.
                            DecayLine = RettaDiDecadimento.FromDinamicaRect(left, _top, right, _bottom, _T60val);

                            var date0 = DateTime.FromOADate(0);
                            // X values are OLE Automation dates, whose zero is 30 Dec 1899;
                            // subtracting that date's ticks rebases the bounds at
                            // DateTime.MinValue like the series timestamps.
                            TimeHistory? trimmed = _serieBanda.Filtra(new IntervalloDateTime(DateTime.FromOADate(left).AddTicks(-date0.Ticks), DateTime.FromOADate(right).AddTicks(-date0.Ticks)), false);

                            if (trimmed.Count > 0 && _decadimento != null)
                            {
                                double[] ts = trimmed.Timestamps.Select(ts => ts.ToOADate()).ToArray();
                                double[] values = trimmed.FirstValues.ToArray();
                                double firstTs = trimmed.Timestamps[0].ToOADate();

                                var correl = 0.0;

                                if (forcedLine == null)
                                {
                                    // Least-squares fit of the trimmed samples; the fitted line is
                                    // also stored on the time plot for this band, with the first
                                    // sample time.
                                    DecayLine = RettaDiDecadimento.Regressione(ts, values, left, ref _T60val);
                                    correl = DecayLine.Correlation;
                                    _timePlot.SetDecayLine(_decadimento, DecayLine, bandSelected, ts[0]);
                                }
                                else
                                {
                                    DecayLine = forcedLine;
                                    correl = DecayLine.Correlation;
                                    refreshTable = false;
                                }

                                PlotDecayLine(left, right, updateMarker60, showAnnotations, refreshTable, firstTs, correl, preserveZoom);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Publishes the fitted line. It sets ReverberationTime, adds the red line from the first
        /// sample to the T60 point, and optionally the correlation annotation. It then updates the
        /// table unless an edge is being dragged, and refreshes the marker, axes and level graphics
        /// only when updateMarker60 is set. The T60 crosshair is redrawn each time.
        /// </summary>
        private void PlotDecayLine(double left, double right, bool updateMarker60, bool showAnnotations, bool refreshTable, double firstTs, double correl, bool preserveZoom = false)
        {
            if (DecayLine != null)
            {
                ReverberationTime = DecayLine.TempoDiRiverbero;
                // On the base of the series, as AggiornaIntervalloDecadimento stores the edges.
                ReverberationInterval = new IntervalloDateTime(DateTime.MinValue + DateTime.FromOADate(left).TimeOfDay, DateTime.MinValue + DateTime.FromOADate(right).TimeOfDay);
                _decayLine = PlotCtl.AddLine(DecayLine.Slope, DecayLine.Offset, (firstTs, DecayLine.T60), Color.Red, 2);

                if (showAnnotations)
                {
                    _correlazione = PlotCtl.AddAnnotation($"Correlazione: {correl:N4}", ScottPlot.Alignment.UpperLeft);
                }

                if (!_onCursorMoving)
                {
                    AggiornaTabella(refreshTable);
                }

                if (updateMarker60)
                {
                    UpdateMarker60();
                    // preserveZoom true keeps the user's zoom and skips the automatic axis limits.
                    if (!preserveZoom) { SetAxis(); }
                    UpdateDecaySectors();
                }
                UpdateCrossHair60();
            }
        }

        /// <summary>
        /// Writes the dynamic-range time, the temporary reverberation time and the quality indexes
        /// to the table, and marks the project modified. The wait cursor state is restored
        /// afterwards, even when an error is logged.
        /// </summary>
        private void AggiornaTabella(bool refreshTable)
        {
            if (_table != null && _decadimento != null && CanUpdateTable)
            {
                var currWait = _timePlot?.MainVM?.ComandiGrafici.WaitCursor(true);

                try
                {
                    _table.SetDinamicaTime(ReverberationTime, _decadimento);
                    _table.SetReverberationTimeTemp(ReverberationTime, refreshTable);
                    _table.SetQualityIndexes(_decadimento);

                    if (_timePlot?.MainVM?.CurrentProject != null)
                    {
                        _timePlot.MainVM.CurrentProject.Status = ModifyStatus.Modified;
                    }
                }
                catch (Exception ex)
                {
                    BaseLogged.log.Error(ex);
                }
                _timePlot?.MainVM?.ComandiGrafici.WaitCursor(currWait);
            }
        }

        /// <summary>
        /// Resets _top to the analysis start level, which the range DrawDecayLine had replaced with
        /// the series value, and moves the existing lines and spans instead of recreating them.
        /// </summary>
        private void UpdateDecaySectors()
        {
            if (_decadimento != null)
            {
                _top = _decadimento.Valori.Start;

                if (_decadimento.Valori.DinamicaValue.ContainsKey(_dinamicaCurrent))
                {
                    _bottom = _decadimento.Valori.DinamicaValue[_dinamicaCurrent];
                }

                if (_spanTop != null)
                {
                    _spanTop.Y1 = _top;
                }

                if (_hMax != null)
                {
                    _hMax.Y = _top;
                }

                if (_spanBottom != null)
                {
                    _spanBottom.Y2 = _bottom;
                }

                if (_hBottom != null)
                {
                    _hBottom.Y = _bottom;
                }
            }
        }

        /// <summary>
        /// Crosshair at the T60 time and level; each line's Max stops it at the crossing point. The
        /// vertical label shows the elapsed time plus ReverberationTime divided by 1000 with two
        /// decimals.
        /// </summary>
        private void UpdateCrossHair60()
        {
            if (DecayLine != null)
            {
                _chT60 = PlotCtl.AddCrosshair(DecayLine.T60, _T60val);
                _chT60.VerticalLine.Max = _T60val;
                _chT60.HorizontalLine.Max = DecayLine.T60;
                _chT60.VerticalLine.PositionFormatter = x => $"{GetLabelTimeFromLeft(x, 0)} ({(ReverberationTime / 1000):F2})";
                _chT60.HorizontalLine.PositionFormatter = x => "";

                var xLimits = PlotCtl.GetAxisLimits();

                // If T60 lies beyond the visible right limit, the X boundary is widened to 10%
                // past it.
                if (xLimits.XMax < DecayLine.T60)
                {
                    PlotCtl.XAxis.LockLimits(false);
                    PlotCtl.XAxis.SetBoundary(0.0, DecayLine.T60 * 1.1);
                    PlotCtl.XAxis.LockLimits(true);
                }
            }
        }

        /// <summary>
        /// The green marker sits on the T60 point; its drag handler pins Y so that only its time
        /// changes.
        /// </summary>
        private void UpdateMarker60()
        {
            if (DecayLine != null)
            {
                _marker60 = PlotCtl.AddMarkerDraggable(DecayLine.T60, _T60val, MarkerShape.openCircle, 10, Color.Green);
                _marker60.DragEnabled = true;
                _marker60.Dragged += _marker60_Dragged;
            }
        }

        /// <summary>
        /// Returns the level of the first sample at or after position, or 0 when no series is
        /// loaded.
        /// </summary>
        private double GetValueByPosition(double position)
        {
            var res = 0.0;
            if (_xs != null && _ys != null)
            {
                var x = _xs.ToList().Where(x => x >= position).FirstOrDefault();
                int index = _xs.ToList().IndexOf(x);
                if (index >= 0)
                {
                    res = _ys[index];
                }
            }
            return res;
        }

        /// <summary>
        /// Time label for an edge, shifted by the snap's half sample width. Above one minute it
        /// uses mm:ss,fff (75.25 s gives "01:15,250"), otherwise ss,fff (12.5 s gives "12,500"). It
        /// is empty until the left edge has a snap.
        /// </summary>
        private String GetLabelTimeFromLeft(double x, double left)
        {
            string time = string.Empty;
            if (_leftEdge?.Line.DragSnap is VerticalSnap snap)
            {
                double x0 = x + snap.SemiWidth;

                long mins1 = TimeSpan.FromMinutes(1).Ticks;

                var t = GetTimeFromLeft(x0, left);
                time = Math.Abs(t.Ticks) > mins1 ? t.ToString("mm\\:ss\\,fff") : t.ToString("ss\\,fff");
            }

            return time;
        }

        /// <summary>
        /// Both values are OLE Automation dates, so the difference is the elapsed time between
        /// them.
        /// </summary>
        private TimeSpan GetTimeFromLeft(double x, double left)
        {
            DateTime d = DateTime.FromOADate(x);
            DateTime l = DateTime.FromOADate(left);
            var t = d - l;
            return t;
        }

        /// <summary>
        /// Removes the line, annotation, crosshair, optionally the T60 marker, and all noise-floor
        /// graphics. The T60 marker is kept during its own drag so that the marker being dragged
        /// stays on the plot.
        /// </summary>
        private void ClearDecayLine(bool removeMarker60)
        {
            PlotCtl.Remove(_decayLine);
            PlotCtl.Remove(_markerTop);
            PlotCtl.Remove(_markerBottom);

            if (removeMarker60)
            {
                PlotCtl.Remove(_marker60);
            }

            PlotCtl.Remove(_correlazione);
            PlotCtl.Remove(_chT60);

            foreach (var plot in _clearablePlots)
            {
                PlotCtl.Remove(plot);
            }
            _clearablePlots.Clear();
        }

        private void DrawPlateau(IntervalloDateTime a)
        {
        }

        /// <summary>
        /// Grey span over the noise interval. When its Max is above 0, a solid line is drawn at Max
        /// and a dotted threshold at Max minus scarto; e.g. Max 40 with scarto 5 gives a dotted
        /// line at 35.
        /// </summary>
        private void DrawFondo(IntervalloDateTime fondo, double scarto)
        {
            double start = fondo.Start.ToOADate();
            double end = fondo.End.ToOADate();
            double threshold = fondo.Max - scarto;

            _clearablePlots.Add(PlotCtl.AddHorizontalSpan(start, end, Color.FromArgb(128, Color.DarkGray)));

            if (fondo.Max > 0)
            {
                _clearablePlots.Add(PlotCtl.AddLine(start, fondo.Max, end, fondo.Max, Color.Black, 1));

                var lineThold = PlotCtl.AddLine(start, threshold, end, threshold, Color.Black, 1);
                _clearablePlots.Add(lineThold);

                lineThold.LineStyle = LineStyle.Dot;
            }
        }

        /// <summary>
        /// Applies time tick labels, Y ticks, the axis label and automatic limits. It is skipped
        /// before a decay exists and during edge drags.
        /// </summary>
        private void SetAxis()
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                if (_decadimento != null && !_onCursorMoving)
                {
                    PlotCtl.XAxis.TickLabelFormat(x =>
                    {
                        string res = "";
                        if (Double.IsFinite(x))
                        {
                            // FFF drops trailing zeros of the fraction, so half a second reads
                            // "00:00,5".
                            res = DateTime.FromOADate(x).ToString("mm:ss,FFF");
                        }
                        return res;
                    });

                    if (_showDifferentialTicks)
                    {
                        // Ticks sit at the analysis levels, each labelled with its name and value
                        // to one decimal.
                        PlotCtl.YAxis.ManualTickPositions
                        (
                            [_decadimento.Valori.T60, _decadimento.Valori.Tmax, _decadimento.Valori.T30, _decadimento.Valori.T20, _decadimento.Valori.T10, _decadimento.Valori.Start, _decadimento.Valori.Max],
                            [$"T60({_decadimento.Valori.T60:F1})", $"Tmax({_decadimento.Valori.Tmax:F1})", $"T30({_decadimento.Valori.T30:F1})", $"T20({_decadimento.Valori.T20:F1})",
                                $"T10({_decadimento.Valori.T10:F1})", $"0({_decadimento.Valori.Start:F1})", $"Max({_decadimento.Valori.Max:F1})"]
                        );
                    }
                    else
                    {
                        PlotCtl.YAxis.AutomaticTickPositions();
                    }

                    PlotCtl.XAxis.Label(ResourceDictionaries.Utility.LoadString("AsseTempoLabel"));

                    SetAxisX();
                    SetAxisY();

                    Control.Render(false);
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Computes xMax as 10% beyond the later of the last sample and the end of the decay line.
        /// The axis maximum is reset only when the current one is below xMax or more than 30% above
        /// it; for example, with xMax 1.0 a current maximum between 1.0 and 1.3 is kept.
        /// </summary>
        private void SetAxisX()
        {
            PlotCtl.XAxis.LockLimits(false);
            if (_decayLine != null && _xs != null)
            {
                double xMax = Math.Max(_xs.Max(), _decayLine.Xs[1]) * 1.1;
                double xMin = _xs[0] * 0.9;
                PlotCtl.YAxis.Dims.SetBoundsOuter(xMin, xMax);

                if (PlotCtl.XAxis.Dims.Max < xMax ||
                    (PlotCtl.XAxis.Dims.Max > (xMax * 1.3)))
                {
                    PlotCtl.XAxis.Dims.SetAxis(null, xMax);
                }
            }
        }

        /// <summary>
        /// Fits both the series and the decay line with a 10% margin. yMin moves away from the
        /// data: 20 becomes 18, and -10 becomes -11.
        /// </summary>
        private void SetAxisY()
        {
            PlotCtl.YAxis.LockLimits(false);
            if (_decayLine != null && _ys != null)
            {
                double yMax = Math.Max(_decayLine.Ys.Max(), _ys.Max()) * 1.1;
                double yMin = Math.Min(_decayLine.Ys.Min(), _ys.Min());
                yMin = yMin > 0 ? yMin * 0.9 : yMin * 1.1;
                PlotCtl.YAxis.Dims.SetBoundsOuter(yMin, yMax);
                PlotCtl.YAxis.Dims.SetAxis(yMin, yMax);
            }
        }

        /// <summary>
        /// Acts only while the right edge stays right of the left edge and inside the axis. Moving
        /// at or before the decay start snaps the edge back to it; otherwise the interval is saved,
        /// the line refitted without a table refresh, and cursor 101 moved. The table update is
        /// deferred to button release via _aggiornaTabellaWhenIdle.
        /// </summary>
        private void RightEdgeDragged(object sender, EventArgs e)
        {
            if (_rightEdge != null && _leftEdge != null && _timePlot != null && _spanSamples != null && _rightEdge.X > _leftEdge.X && _rightEdge.X < PlotCtl.XAxis.Dims.Max)
            {
                _onCursorMoving = true;
                _aggiornaTabellaWhenIdle = true;
                SettoriDecadimento dinamica = SettoriDecadimento.Decadimento;

                if (_rightEdge.X <= _timePlot.DecayStart)
                {
                    _rightEdge.X = _timePlot.DecayStart;
                }
                else
                {
                    AggiornaIntervalloDecadimento();
                    DrawDecayLine(_leftEdge.X, _rightEdge.X, dinamica, true, true, false);

                    SetCursorPosition(101, _rightEdge.X, _bottom);
                }

                // Stores the new right position for this band; -1 leaves the other position
                // argument unset.
                _timePlot.SetLastDinamicaPosition(dinamica, _serieBanda?.Name, null, null, _rightEdge.X, -1);
                _spanSamples.X2 = _rightEdge.X;

                AllineaMainPlot();
                SetAxisY();
                _onCursorMoving = false;
            }
        }

        /// <summary>
        /// Refits as the left edge moves, with the same deferral as the right edge. The time plot
        /// returns the accepted left position, which replaces the dragged one.
        /// </summary>
        private void LeftEdgeDragged(object sender, EventArgs e)
        {
            _onCursorMoving = true;
            if (_leftEdge != null && _rightEdge != null && _leftCursor != null && _timePlot != null && _spanSamples != null && _leftEdge.X < _rightEdge.X && _leftEdge.X > PlotCtl.XAxis.Dims.Min)
            {
                _aggiornaTabellaWhenIdle = true;
                SettoriDecadimento dinamica = SettoriDecadimento.Decadimento;

                var edgesLeftRight = _timePlot.SetLastDinamicaPosition(dinamica, _serieBanda?.Name, null, null, -1, _leftEdge.X);

                _leftEdge.X = edgesLeftRight.Item1;

                AggiornaIntervalloDecadimento();
                DrawDecayLine(_leftEdge.X, _rightEdge.X, dinamica);

                SetCursorPosition(100, _leftEdge.X, _top);

                // DecayStart is updated only after the refit, so the degenerate-interval check in
                // DrawDecayLine still compares against the previous start.
                _timePlot.DecayStart = _leftEdge.X;
                _spanSamples.X1 = _leftEdge.X;

                SetAxisY();
            }
            _onCursorMoving = false;
        }

        /// <summary>
        /// Moves a vertical cursor to the sample at x plus half the sample spacing, reporting the
        /// given reference level as intercept and the series value as level. The lookup needs an
        /// exact timestamp match; otherwise the cursor is left where it is.
        /// </summary>
        private void SetCursorPosition(int id, double x, double yDecay)
        {
            NsCursor? cursorX = _timePlot.MainVM?.TabCursori.VerticalNsCursors.FirstOrDefault(c => c.Id == id);

            if (cursorX != null && _xs?.Length > 0 && _ys?.Length > 0)
            {
                double semiWidth = _xs.Length > 1 ? (_xs[1] - _xs[0]) / 2 : 0;
                int index = Array.IndexOf(_xs, x + semiWidth);
                if (index >= 0)
                {
                    List<(String, double)> cursors = new List<(String, double)>();
                    cursors.Add((PARAMETER_INTERCEPT, yDecay));
                    cursors.Add((PARAMETER_LEVEL, _ys[index]));

                    foreach ((string name, double posy) in cursors)
                    {
                        double x_0 = x + semiWidth;

                        cursorX.SetCursorPosition(x_0, posy, CursorType.Time, name);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the edges into the analysis interval and the current sector as times of day based
        /// at DateTime.MinValue, matching the series timestamps.
        /// </summary>
        private void AggiornaIntervalloDecadimento()
        {
            if (_decadimento != null && _leftEdge != null && _rightEdge != null)
            {
                _decadimento.Intervallo.Start = DateTime.MinValue + DateTime.FromOADate(_leftEdge.X).TimeOfDay;
                _decadimento.Intervallo.End = DateTime.MinValue + DateTime.FromOADate(_rightEdge.X).TimeOfDay;

                if (_decadimento.Valori.Settori.ContainsKey(_dinamicaCurrent))
                {
                    _decadimento.Valori.Settori[_dinamicaCurrent].End = _decadimento.Intervallo.End;
                    _decadimento.Valori.Settori[_dinamicaCurrent].Start = _decadimento.Intervallo.Start;
                }
            }
        }

        #endregion Private Methods

        #region Events

        /// <summary>
        /// On release after an edge drag, it rescales the axes (unless Shift is held to keep the
        /// zoom), refreshes the table and stores the decay in the active isolation analysis. It
        /// always shows a tooltip with the mouse time and dB and starts the tooltip timer.
        /// </summary>
        protected override void LeftButtonUp(Polygon? selectionRect, MouseButtonEventArgs e)
        {
            base.LeftButtonUp(selectionRect, e);

            if (_aggiornaTabellaWhenIdle)
            {
                if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                {
                    SetAxis();
                }
                AggiornaTabella(true);
                _aggiornaTabellaWhenIdle = false;

                if (_timePlot?.MainVM is NsIsolation.ViewModel.IsolationMainVM isov && _decadimento != null)
                {
                    isov.AnalisiAttiva?.SetDecadimento(_decadimento);
                }
            }
            var pos = Control.GetMouseCoordinates();
            string tooltipText = $"x:{DateTime.FromOADate(pos.Item1):mm:ss,FF}{Environment.NewLine}y:{pos.Item2:N1} dB";

            _mouseTooltip = PlotCtl.AddTooltip(tooltipText, pos.Item1, pos.Item2);

            Control.Render(false);
            _mouseTooltipTimer.Start();
        }

        /// <summary>
        /// Keeps the multi-decay main plot's edges aligned with this plot's.
        /// </summary>
        private void AllineaMainPlot()
        {
            if (_multiDecayVM != null && _leftEdge != null && _rightEdge != null)
            {
                _multiDecayVM.AllineaMainPlot(_leftEdge.X, _rightEdge.X);
            }
        }

        /// <summary>
        /// Y is pinned to the T60 level, so dragging the marker changes only its time. A line from
        /// (left edge, top) through the marker is intersected with the bottom level to give the new
        /// right edge, snapped to the sample grid. For example, (0 s, 0 dB) and (2 s, -60 dB) with
        /// a bottom of -30 dB put the edge at 1 s. The refit keeps the marker.
        /// </summary>
        private void _marker60_Dragged(object? sender, EventArgs e)
        {
            if (_rightEdge != null && _leftEdge != null && _marker60 != null)
            {
                var dinamica = SettoriDecadimento.Decadimento;

                _onDragged = true;

                _marker60.Y = _T60val;

                var rettadidecadimentoLine = RettaDiDecadimento.FromDinamicaRect(_leftEdge.X, _top, _marker60.X, _marker60.Y, _marker60.Y);

                double time = rettadidecadimentoLine.X(_bottom);

                _rightEdge.X = _rightEdge.Line.DragSnap.Snap(new ScottPlot.Coordinate(time, _bottom)).X;

                DrawDecayLine(_leftEdge.X, _rightEdge.X, dinamica, false);
            }
        }

        /// <summary>
        /// Completes a marker drag with a full refit and table refresh; the zoom is preserved only
        /// while Shift is held.
        /// </summary>
        protected void Control_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_onDragged && _rightEdge != null && _leftEdge != null)
            {
                var dinamica = SettoriDecadimento.Decadimento;
                bool zoom = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

                DrawDecayLine(_leftEdge.X, _rightEdge.X, dinamica, true, true, true, null, zoom);
            }

            _onDragged = false;
        }

        /// <summary>
        /// Inside the visible time range, Shift+right click moves the right edge and a plain right
        /// click moves the left edge. The move applies only if the edges stay in order, and the
        /// line is then refitted.
        /// </summary>
        private void Control_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var position = Control.GetMouseCoordinates();

            if (_rightEdge != null && _leftEdge != null && PlotCtl.XAxis.Dims.Min < position.Item1 && position.Item1 < PlotCtl.XAxis.Dims.Max)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (position.Item1 > _leftEdge.X)
                    {
                        _rightEdge.X = position.Item1;
                    }
                }
                else
                {
                    if (position.Item1 < _rightEdge.X)
                    {
                        _leftEdge.X = position.Item1;
                    }
                }
                DrawDecayLine(_leftEdge.X, _rightEdge.X, SettoriDecadimento.Decadimento);
            }
        }

        #endregion
    }
}
