using System.Drawing;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.View;

namespace MiriLia.NsModules.ViewModel
{
    public partial class PlotVM
    {
        /// <summary>Shows or hides the series of misura on the plot; returns its colour (empty when the plot has no such series).</summary>
        public Color ShowHideMisura(Misura misura, bool show)
        {
            if (ScottPlott is not ScottPlotBase plot || !plot.Signals.TryGetValue(misura.Id, out var serie))
                return Color.Empty;
            serie.IsVisible = show;
            plot.Refresh();
            return serie.Color;
        }
    }
}
