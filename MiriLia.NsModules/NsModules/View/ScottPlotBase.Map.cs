using System.Collections.Generic;
using System.Drawing;

namespace MiriLia.NsModules.View
{
    public partial class ScottPlotBase
    {
        /// <summary>The overview map that marks the window this plot shows.</summary>
        public ScottPlotMap PlotMap { get; set; }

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
