using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using MiriLia.Modules.Plotter;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot.Plottable;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Time-history plot of a measurement: its masked zones, the tooltip shown where the mouse is
    /// released, a selection rectangle, the time window moved by slices, and the overview map kept
    /// in step with the window shown.
    /// </summary>
    public class ScottPlotMisura : ScottPlott
    {
        /// <summary>The highlighted zones of the sources and masks, with the source each belongs to.</summary>
        protected List<ZoneMascherate> _zoneMascherate = new List<ZoneMascherate>();
        protected Tooltip _mouseTooltip;
        /// <summary>Takes the mouse tooltip away a few seconds after it is shown.</summary>
        protected DispatcherTimer _mouseTooltipTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        protected Polygon _selectionRect;

        public ScottPlotMisura(object control, object objWindow, string docId = "") : base(control as ScottPlot.WpfPlot, objWindow as MainPlotControl, docId)
        {
            _mouseTooltipTimer.Tick += (s, e) =>
            {
                _mouseTooltipTimer.Stop();
                RemoveMouseTooltip();
                Control.Render(false);
            };
            if (Control != null)
            {
                Control.AxesChanged += Control_AxesChanged;
                Control.MouseLeftButtonUp += (s, e) => LeftButtonUp(_selectionRect, e);
            }
        }

        /// <summary>True when the window shows the end of the measurement.</summary>
        public bool IsAlignToRight => PlotCtl.GetAxisLimits().XMax >= _maxX;

        /// <summary>True when the window shows the start of the measurement.</summary>
        public bool IsAlignToLeft => PlotCtl.GetAxisLimits().XMin <= _minX;

        /// <summary>Moves the window back by slice, not past the start of the measurement.</summary>
        public void SliceMoveLeft(TimeSpan slice)
        {
            var limits = PlotCtl.GetAxisLimits();
            var min = Math.Max(_minX, limits.XMin - slice.TotalDays);
            SpostaAreaVisibile(min, min + (limits.XMax - limits.XMin));
        }

        /// <summary>Moves the window on by slice, not past the end of the measurement.</summary>
        public void SliceMoveRight(TimeSpan slice)
        {
            var limits = PlotCtl.GetAxisLimits();
            var max = Math.Min(_maxX, limits.XMax + slice.TotalDays);
            SpostaAreaVisibile(max - (limits.XMax - limits.XMin), max);
        }

        /// <summary>Samples per day (the unit of the time axis) of a series sampled every period (its own period when zero).</summary>
        protected double GetSampleRate(TimeHistory th, TimeSpan period)
        {
            var passo = period > TimeSpan.Zero ? period : TimeSpan.FromMilliseconds(th.Period);
            return 1 / passo.TotalDays;
        }

        /// <summary>Highlights the source's intervals and keeps them as zones (a mask's zones mask the plot).</summary>
        public override void HilightTimeHistory(NsSorgente sorgente, bool clear = true, bool spectral = false, bool enableDrag = true)
        {
            base.HilightTimeHistory(sorgente, clear, spectral, enableDrag);
            _zoneMascherate.AddRange(sorgente.Sorgente.Intervalli.Select((i, n) => new ZoneMascherate { Zona = i, Id = $"{sorgente.Id}_{n}", SorgenteId = sorgente.Id, IsSorgente = !sorgente.Sorgente.Maschera }));
        }

        public override void ClearHighlight(string? id = null, bool maschere = false)
        {
            _zoneMascherate.RemoveAll(z => id == null || z.SorgenteId == id);
            base.ClearHighlight(id, maschere);
        }

        /// <summary>Takes the selection rectangle off the plot.</summary>
        public void ClearSelectionRect()
        {
            if (_selectionRect != null)
            {
                PlotCtl.Remove(_selectionRect);
                _selectionRect = null;
                Control.Render(false);
            }
        }

        /// <summary>
        /// At the release of the left button: the previous mouse tooltip goes away and, when a
        /// selection rectangle is drawn, the plot zooms to it.
        /// </summary>
        protected virtual void LeftButtonUp(Polygon? selectionRect, MouseButtonEventArgs e)
        {
            RemoveMouseTooltip();
            if (selectionRect != null)
            {
                var area = selectionRect.GetAxisLimits();
                if (area.XMax > area.XMin && area.YMax > area.YMin)
                    PlotCtl.SetAxisLimits(area.XMin, area.XMax, area.YMin, area.YMax);
                ClearSelectionRect();
            }
            Control.Render(false);
        }

        /// <summary>The window shown changed: the overview map marks it.</summary>
        protected virtual void Control_AxesChanged(object? sender, EventArgs e)
        {
            PlotMap?.SynchMap(PlotCtl.XAxis, Id);
        }

        private void RemoveMouseTooltip()
        {
            if (_mouseTooltip != null)
            {
                PlotCtl.Remove(_mouseTooltip);
                _mouseTooltip = null;
            }
        }

        /// <summary>
        /// Highlights interval idIntervallo of the source (its intervals are numbered as in
        /// HilightTimeHistory: "sourceId_n") in the source's colour, with the running Leq of the
        /// interval (when given) drawn over it.
        /// </summary>
        public void HilightIntervallo(NsSorgente sorgente, string idIntervallo, TimeHistory runningLeq)
        {
            ClearHighlight(idIntervallo);
            var intervallo = sorgente.Sorgente.Intervalli.Where((i, n) => $"{sorgente.Id}_{n}" == idIntervallo).FirstOrDefault();
            if (intervallo == null)
                return;
            var zona = new List<IPlottable> { PlotCtl.AddHorizontalSpan(intervallo.Start.ToOADate(), intervallo.End.ToOADate(), System.Drawing.Color.FromArgb(80, sorgente.Color)) };
            if (runningLeq?.Count > 0)
                zona.Add(PlotCtl.AddScatterStep(runningLeq.Timestamps.Select(t => t.ToOADate()).ToArray(), runningLeq.Values.Select(v => v.Length > 0 ? v[0] : double.NaN).ToArray(), sorgente.Color, 2, sorgente.Name));
            _evidenziazioni[idIntervallo] = zona;
            Control.Render(false);
        }

        /// <summary>Shows (true) or takes away the dimension line between vertical cursors 0 and 1, labelled with the time between them.</summary>
        public void ShowQuotation(bool show)
        {
            ClearHighlight(QUOTATION_ID);
            if (show && VerticalCursors.TryGetValue(0, out var v0) && VerticalCursors.TryGetValue(1, out var v1))
            {
                var y = PlotCtl.GetAxisLimits().YMax;
                var durata = TimeSpan.FromDays(Math.Abs(v1.X - v0.X));
                _evidenziazioni[QUOTATION_ID] = new List<IPlottable>
                {
                    PlotCtl.AddLine(v0.X, y, v1.X, y, System.Drawing.Color.Black),
                    PlotCtl.AddTooltip(durata.ToString(@"hh\:mm\:ss"), (v0.X + v1.X) / 2, y),
                };
            }
            Control.Render(false);
        }

        private const string QUOTATION_ID = "Quotation";
        private const string FASCE_ID = "FasceOrarie";

        /// <summary>Shows (true) or takes away the time bands, each in the colour of its number among numFasce.</summary>
        public void ShowFasceOrarie(bool show, List<IntervalloDateTime> fasce, int numFasce)
        {
            ClearHighlight(FASCE_ID);
            if (show && fasce != null)
            {
                var colori = Enumerable.Range(0, Math.Max(1, numFasce)).Select(_ => _colorManagerPlot.NextColour()).ToList();
                _evidenziazioni[FASCE_ID] = fasce.Select((f, n) => (IPlottable)PlotCtl.AddHorizontalSpan(f.Start.ToOADate(), f.End.ToOADate(), System.Drawing.Color.FromArgb(60, colori[n % colori.Count]))).ToList();
            }
            Control.Render(false);
        }

        /// <summary>Highlights (show) or takes away the interval in color; clear takes away the other highlights first.</summary>
        public void HilightGenericIntervallo(IntervalloDateTime intervallo, System.Drawing.Color color, bool show = true, bool clear = false)
        {
            var id = $"{intervallo.Start.Ticks}_{intervallo.End.Ticks}";
            ClearHighlight(clear ? null : id);
            if (show)
                _evidenziazioni[id] = new List<IPlottable> { PlotCtl.AddHorizontalSpan(intervallo.Start.ToOADate(), intervallo.End.ToOADate(), color) };
            Control.Render(false);
        }

        /// <summary>Shows (show) or hides series id; returns its colour (default when the plot has no such series).</summary>
        public System.Drawing.Color ShowHideTimeHistory(string id, bool show)
        {
            if (!Signals.TryGetValue(id, out var signal))
                return default;
            signal.IsVisible = show;
            Control.Render(false);
            return signal.Color;
        }

        /// <summary>Draws a measurement's level time history (dB, SPL) as series id.</summary>
        public (int, System.Drawing.Color?) TimeHistory(TimeHistory th, string id, string parameter, List<Db.Cursor> cursori, double sampleFreq)
        {
            return TimeHistory(th, id, parameter, cursori, sampleFreq, Db.UnitàDiMisura.SPL);
        }
    }
}
