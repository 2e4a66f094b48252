using MiriLia.NsModules.Db;

namespace MiriLia.NsModules;

/// <summary>A frequency weighting: its correction (dB) per band centre frequency.</summary>
public class Ponderazione
{
    public string Name { get; set; }
    public Dictionary<double, double> Curve { get; set; } = new();

    /// <summary>
    /// The A, C and Z weightings of IEC 61672-1 at the third-octave centres, to 0.1 dB, worked at
    /// the exact base-10 frequencies: A = 20·lg(f₄²f⁴ / ((f²+f₁²)·√(f²+f₂²)·√(f²+f₃²)·(f²+f₄²))) + 2.00,
    /// C = 20·lg(f₄²f² / ((f²+f₁²)(f²+f₄²))) + 0.06, f₁ = 20.6, f₂ = 107.7, f₃ = 737.9, f₄ = 12194 Hz.
    /// </summary>
    public static Dictionary<string, Ponderazione> Standard()
    {
        const double f1 = 20.598997, f2 = 107.65265, f3 = 737.86223, f4 = 12194.217;
        double A(double f) => 20 * Math.Log10(f4 * f4 * Math.Pow(f, 4) / ((f * f + f1 * f1) * Math.Sqrt(f * f + f2 * f2) * Math.Sqrt(f * f + f3 * f3) * (f * f + f4 * f4))) + 2.00;
        double C(double f) => 20 * Math.Log10(f4 * f4 * f * f / ((f * f + f1 * f1) * (f * f + f4 * f4))) + 0.06;
        Ponderazione Curva(string name, Func<double, double> p) => new()
        {
            Name = name,
            Curve = OctaveMeasureDoc.GetThirdBands().ToDictionary(b => b, b => Math.Round(p(1000 * Math.Pow(10, Math.Round(10 * Math.Log10(b / 1000)) / 10)), 1))
        };
        return new() { { "A", Curva("A", A) }, { "C", Curva("C", C) }, { "Z", Curva("Z", _ => 0) } };
    }
}
