using System;
using System.Collections.Generic;
using System.Drawing;
using MiriLia.NsModules.Model;

namespace MiriLia.NsModules.View
{
    public partial class ScottPlotBase
    {
        /// <summary>The overview map that marks the window this plot shows.</summary>
        public ScottPlotMap PlotMap { get; set; }

        /// <summary>Text of the tooltip of cursor at position: its two coordinates, as the cursors' labels give them.</summary>
        protected virtual string GetTextTooltip((double, double) position, NsCursor cursor)
        {
            return CursorPositionFormatter("X", true, position.Item1) + Environment.NewLine + CursorPositionFormatter("Y", false, position.Item2);
        }

        /// <summary>Images of the plot for a report (its cursors shown only withCursor).</summary>
        internal virtual List<Bitmap> GetBitmap(PlotSorgentiControl sorgentiControl, bool withCursor)
        {
            List<int> vcursors = new List<int>(), hcursors = new List<int>();
            if (!withCursor)
                HideAllCursors(out vcursors, out hcursors);
            var bitmap = GetCurrentBitmap();
            if (!withCursor)
                RestoreCursoreHidden(vcursors, hcursors);
            return new List<Bitmap> { bitmap };
        }
    }
}
