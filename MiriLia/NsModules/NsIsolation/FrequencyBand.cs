using System.Globalization;
using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>
/// A nominal octave or third-octave band (IEC 61260-1); the octave centres are every third
/// third-octave centre, from 1 kHz.
/// </summary>
public class FrequencyBand
{
    public static readonly double[] _bands3 = OctaveMeasureDoc.GetThirdBands();
    public static readonly string[] _labels3 = _bands3.Select(b => b.ToString(CultureInfo.InvariantCulture)).ToArray();
    private static readonly double[] _bands1 = _bands3.Where((b, i) => (i - Array.IndexOf(_bands3, 1000d)) % 3 == 0).ToArray();

    public FrequencyBand(double value, bool third)
    {
        Value = value;
        Third = third;
    }

    public double Value { get; }
    public bool Third { get; }
    public string Code => Value.ToString(CultureInfo.InvariantCulture);

    private static double[] Bande(bool third) => third ? _bands3 : _bands1;

    /// <summary>The bands from low to high, both included; -1 leaves that side open.</summary>
    public static double[] GetBands2(double low, double high, bool third) =>
        Bande(third).Where(b => (low < 0 || b >= low) && (high < 0 || b <= high)).ToArray();

    public static IEnumerable<FrequencyBand> GetBands(double low, double high, bool third) =>
        GetBands2(low, high, third).Select(b => new FrequencyBand(b, third));

    /// <summary>The given number of consecutive bands from the first one not below start.</summary>
    public static double[] GetBandsValues(double start, int count, bool third) =>
        Bande(third).Where(b => b >= start).Take(count).ToArray();
}
