using System.Drawing;

namespace MiriLia.NsModules.Plotter
{
    /// <summary>
    /// Hands out the colours of a palette in turn, starting again after the last.
    /// </summary>
    public class ColorManager
    {
        private static readonly Color[] _palette =
        {
            Color.FromArgb(31, 119, 180), Color.FromArgb(255, 127, 14), Color.FromArgb(44, 160, 44),
            Color.FromArgb(214, 39, 40), Color.FromArgb(148, 103, 189), Color.FromArgb(140, 86, 75),
            Color.FromArgb(227, 119, 194), Color.FromArgb(127, 127, 127), Color.FromArgb(188, 189, 34),
            Color.FromArgb(23, 190, 207)
        };

        private int _next;

        public Color NextColour()
        {
            var color = _palette[_next];
            _next = (_next + 1) % _palette.Length;
            return color;
        }
    }
}
