using System.Drawing;

namespace MiriLia.NsUtility
{
    /// <summary>One class of a colour scale: the levels in Range are drawn in Color.</summary>
    public class ColorIntensity
    {
        public Intervallo<double> Range { get; set; }
        public Color Color { get; set; }
    }
}
