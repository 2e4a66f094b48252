/*
 * Time-history plot view on top of ScottPlotBase, bound to a MainPlotControl and its
 * MainWindowViewModel. The view model comes from the window when it has one, otherwise from the
 * base's stored wp value. Axis changes resync the window's sources and move the visible area.
 * Refreshed signals are pushed on to PlotMap unless this instance is itself a ScottPlotMap. A
 * draggable audio cursor follows the player, is clamped to the active interval while dragged, and
 * sends its position back to the player.
 */
using MiriLia.Modules.View;
using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    public class ScottPlott: ScottPlotBase
    {
        #region prop
        protected MainPlotControl _window { get; set; }
        public string DocumentId { get; set; }
        protected MiriLia.Modules.Plotter.NsVerticalLine _audioCursor;
        protected PlotVM _plot;
        protected NsVistaBase _vista;

        private AudioPlayerVM? _player => _mainVM?.ComandiSorgenti.Player;

        /// <summary>
        /// Falls back to _mainVMBase both when there is no window and when the window's ViewModel
        /// is null.
        /// </summary>
        protected MainWindowViewModel? _mainVM => _window?.ViewModel ?? _mainVMBase;

        protected MainWindowViewModel? _mainVMBase
        {
            get { return wp; }
            set { wp = value; }
        }

        public ScottPlott(ScottPlot.WpfPlot control, MainPlotControl window, string docId = "") : base(control, window?.ViewModel)
        {
            _window = window;
            DocumentId = docId;
            // Captured once, from whichever view model _mainVM resolves to at construction.
            _plot = _mainVM?.Plot; //parametri Plot Editor
        }

        protected bool _isFFT { get; set; } = false;
        #endregion

        public override bool SetAxis(AxisSettingsVM settings)
        {
            // ScottPlotMap instances skip axis handling entirely and report success.
            if (this is ScottPlotMap) return true;
            
            var result = base.SetAxis(settings);
            if (result && _window != null)
            {
                var limits = Control.Plot.GetAxisLimits();
                // X limits are OLE Automation dates, so the end is XMin plus SizeTempo, or plus
                // zero when SizeTempo is null; half a day added to 45000.0 gives 45000.5.
                var max = DateTime.FromOADate(limits.XMin) + settings.SizeTempo.GetValueOrDefault();
                _window.PlotSources?.SynchSorgenti(Control.Plot.XAxis);
                SpostaAreaVisibile(limits.XMin, max.ToOADate()); //aggiorna spettri e plot
            }
            return result;
        }

        public override string CursorPositionFormatter(string id, bool vertical, double arg)
        {
            string position;
            if (!vertical) 
            {
                // Values in dB show five decimals so small differences stay visible; every other
                // unit shows one.
                position = arg.ToString(_mainVM?.VistaAttiva?.UnitàDiMisura == UnitàDiMisura.dB? "N5" : "N1");
            } else
            {
                var dt = DateTime.FromOADate(arg);
                position = dt.ToString("dd/MM/yyyy HH:mm:ss,fff");
            }
            
            return id + ": " + position;
        }

        public override void RefreshTimeHistory(string id, TimeHistory newTh, UnitàDiMisura um, bool render = true)
        {
            base.RefreshTimeHistory(id, newTh, um, render);
            if (Signals.ContainsKey(id))
            {
                var signal = Signals[id];
                // Fills _ys from the new history, and the signal takes those values on the next
                // line.
                GetSignalPoints(newTh);
                signal.Ys = _ys;
                PlotCtl.YAxis.Label(um.ToString(), System.Drawing.Color.Black);
                if (render)
                {
                    SetAxisLimits(newTh, false);
                    PlotCtl.AxisAutoY();
                    Control.Render(false);
                }

                // Only the main plot forwards to the map, so a map refresh does not call itself
                // again.
                if (this is not ScottPlotMap)
                {
                    PlotMap.RefreshTimeHistory(id, newTh, um, render);
                }
            }   
        }

        internal void SetAudioCursor(NsSorgente? sorgenteAttiva, bool show = true)
        {
            // The previous line is removed first, so at most one audio cursor line sits on the
            // plot.
            if (_audioCursor != null)
            {
                PlotCtl.Remove(_audioCursor.Line);
            }
            if (show && sorgenteAttiva != null && _mainVM != null)
            {
                if (sorgenteAttiva.Sorgente.IsAudio)
                {
                    _audioCursor = new(PlotCtl.AddVerticalLine(_mainVM.ComandiSorgenti.Player.PlayPositionAbsolute.ToOADate(), color: System.Drawing.Color.Black, 2.0F), -1, plot: this);
                    _audioCursor.DragEnabled = true;
                    // Snaps dragging to the signal's sample X positions, so the cursor lands on
                    // real samples.
                    _audioCursor.Line.DragSnap = new VerticalSnap(_xs);
                    _audioCursor.Line.Dragged += AudioCursorDragged;
                    _audioCursor.Line.PositionFormatter = AudioCursorFormatter;
                    _audioCursor.Line.PositionLabel = true;
                    _audioCursor.Line.PositionLabelOppositeAxis = true;
                    _audioCursor.Line.PositionLabelFont.Size = 10;
                    // Moved to the end of the plottable list so it draws above the signals.
                    PlotCtl.MoveLast(_audioCursor.Line);
                }
            }
            Control.Render(false);
        }

        public override void SynchAudioCursor(DateTime position)
        {
            if (_audioCursor != null)
            {
                // DateTime.MinValue means no position, and the cursor stays where it is.
                if (position > DateTime.MinValue)
                {
                    _audioCursor.X = position.ToOADate();
                    Control.Render(false);
                }
            }
        }

        public override void ClearHighlight(string? id = null, bool maschere = false)
        {
            if (_audioCursor != null)
                PlotCtl.Remove(_audioCursor.Line);
            base.ClearHighlight(id, maschere);
        }

        protected double GetFrequencyPosition(double value)
        {
            return _isFFT ? value : Math.Log10(value);
        }

        #region private methods

        private string AudioCursorFormatter(double time)
        {
            var start = _mainVM?.ComandiSorgenti?.IntervalloAttivo?.Start; //X Axis Start
            var dateTime = DateTime.FromOADate(time);
            // With no active interval, diff is null and the second line shows 0 seconds.
            var diff = dateTime - start;
            return dateTime.ToString("dd/MM/yyyy HH:mm:ss,fff") + Environment.NewLine + diff.GetValueOrDefault().TotalSeconds;
        }

        private void AudioCursorDragged(object? sender, EventArgs e)
        {
            if (_audioCursor != null && _player != null)
            {
                var limits = _mainVM?.ComandiSorgenti.IntervalloAttivo;
                if (limits != null)
                {
                    var start = limits.Start.ToOADate();
                    var end = limits.End.ToOADate();

                    // Clamps the dragged line to the active interval before the player is moved to
                    // it.
                    if (_audioCursor.X < start)
                    {
                        _audioCursor.X = start;
                    } 
                    if (_audioCursor.X > end)
                    {
                        _audioCursor.X = end;
                    }
                    _player.SetPlayerPosition(DateTime.FromOADate(_audioCursor.X), false);
                }
            }
        }
        #endregion
    }
}
