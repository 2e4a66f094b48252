/*
 * Debounces vertical cursor drags: each move restarts a dispatcher timer, so VLineDragged runs
 * once the cursor has rested for VLINE_DRAGGED_DELAY milliseconds, or at once when that delay is
 * zero or less.
 */
using System;
using System.Windows.Threading;

namespace MiriLia.NsModules.View
{
    public partial class ScottPlotBase
    {
        private DispatcherTimer _vLineDraggedTimer;

        /// <summary>Milliseconds a dragged vertical cursor must rest before VLineDragged runs (0: on every move).</summary>
        protected int VLINE_DRAGGED_DELAY { get; set; }

        private void VLineDraggedDopoRitardo(int id)
        {
            // Stopping the earlier timer drops its pending call, so a burst of moves yields one
            // VLineDragged, for the latest id.
            _vLineDraggedTimer?.Stop();
            if (VLINE_DRAGGED_DELAY <= 0)
            {
                VLineDragged(id);
                return;
            }
            _vLineDraggedTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(VLINE_DRAGGED_DELAY) };
            _vLineDraggedTimer.Tick += (s, e) =>
            {
                // Stopped first, so each rest fires only once.
                _vLineDraggedTimer.Stop();
                VLineDragged(id);
            };
            _vLineDraggedTimer.Start();
        }
    }
}
