using System.Collections.Generic;
using System.Drawing;
using MiriLia.NsModules.Plotter;

namespace MiriLia.Modules.Plotter
{
    /// <summary>
    /// Base of the plotters: the colour of each plotted signal, drawn from one palette shared by
    /// every plot, and the text of a cursor's label.
    /// </summary>
    public abstract class PlotBase
    {
        public static ColorManager _colorManagerPlot { get; } = new ColorManager();

        /// <summary>Colour given to each signal id; a signal keeps its colour while it stays here.</summary>
        public static Dictionary<string, Color> _signalsColor { get; } = new Dictionary<string, Color>();

        /// <summary>
        /// Label of cursor <paramref name="id"/> at <paramref name="arg"/>, e.g. "V1: 12.3".
        /// </summary>
        public virtual string CursorPositionFormatter(string id, bool vertical, double arg)
        {
            return $"{id}: {arg:N1}";
        }
    }
}
