using System.Drawing;
using System.Linq;
using MiriLia.Modules.Plotter;

namespace MiriLia.NsModules.View
{
    public partial class ScottPlotBase
    {
        /// <summary>The colour of the sources used as masks.</summary>
        public static readonly Color MASCHERACOLOR = Color.LightGray;

        /// <summary>
        /// Shows (show) or takes away horizontal cursor id (a new id when -1) at initialPosition (the default
        /// position when null); returns its id.
        /// </summary>
        protected virtual int ViewHorizontalCursor(bool show, int id = -1, double? initialPosition = null, Color? color = null, bool enableDrag = true)
        {
            if (id == -1)
                id = HorizontalCursors.Count == 0 ? 0 : HorizontalCursors.Keys.Max() + 1;
            if (HorizontalCursors.Remove(id, out var esistente))
                PlotCtl.Remove(esistente.Line);
            if (show)
            {
                var line = PlotCtl.AddHorizontalLine(GetHCursorDefPositionY(initialPosition), color ?? Color.Black);
                line.DragEnabled = enableDrag;
                line.Dragged += (s, e) => HLineDragged(id);
                HorizontalCursors.Add(id, new NsHorizontalLine(line, id, this) { PositionLabel = true });
            }
            Control.Render(false);
            return id;
        }

        /// <summary>
        /// Sizes the tick labels' font of the Y axis (X when vertical is false) so that label fits in availablePx
        /// pixels; nothing when no room is given.
        /// </summary>
        protected void SetLabelFontSize(string label, double availablePx, bool vertical)
        {
            if (string.IsNullOrEmpty(label) || availablePx <= 0)
                return;
            var axis = vertical ? PlotCtl.YAxis : PlotCtl.XAxis;
            axis.GetSettings(true).ticks.TickLabelFont.Size = (float)System.Math.Min(12, availablePx / (label.Length * 0.6));
        }
    }
}
