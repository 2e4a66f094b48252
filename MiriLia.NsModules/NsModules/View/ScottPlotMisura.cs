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
            if (clear)
                _zoneMascherate.Clear();
            _zoneMascherate.RemoveAll(z => z.SorgenteId == sorgente.Id);
            _zoneMascherate.AddRange(sorgente.Sorgente.Intervalli.Select((i, n) => new ZoneMascherate { Zona = i, Id = $"{sorgente.Id}_{n}", SorgenteId = sorgente.Id, IsSorgente = !sorgente.Sorgente.Maschera }));
            base.HilightTimeHistory(sorgente, clear, spectral, enableDrag);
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
    }
}
