// Stands in for ScottPlot 4: colormaps that turn a byte value into a colour.
using System.Drawing;

namespace ScottPlot.Drawing;

public interface IColormap
{
    string Name { get; }
    (byte red, byte green, byte blue) GetRGB(byte value);
}

public class Colormap
{
    readonly IColormap _colormap;

    public Colormap(IColormap colormap)
    {
        _colormap = colormap;
    }

    public static Colormap Viridis => new(new ViridisColormap());

    public Color GetColor(byte value, double alpha = 1)
    {
        var (red, green, blue) = _colormap.GetRGB(value);
        return Color.FromArgb((int)Math.Round(alpha * 255), red, green, blue);
    }
}

/// <summary>
/// Viridis (the perceptually uniform colormap of matplotlib), linearly interpolated between nine
/// of its colours taken at equal steps.
/// </summary>
internal class ViridisColormap : IColormap
{
    static readonly int[] Stops = [0x440154, 0x482878, 0x3E4989, 0x31688E, 0x26828E, 0x1F9E89, 0x35B779, 0x6ECE58, 0xFDE725];

    public string Name => "Viridis";

    public (byte red, byte green, byte blue) GetRGB(byte value)
    {
        double f = value / 255.0 * (Stops.Length - 1);
        int i = Math.Min((int)f, Stops.Length - 2);
        double t = f - i;
        byte Channel(int shift) => (byte)Math.Round(((Stops[i] >> shift) & 255) * (1 - t) + ((Stops[i + 1] >> shift) & 255) * t);
        return (Channel(16), Channel(8), Channel(0));
    }
}
