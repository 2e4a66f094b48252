using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>
/// The levels of a service equipment (UNI EN ISO 16032 / ISO 10052) as measured, normalised (n)
/// and standardised (nT), per weighting and time constant, with their spectra. Integration picks
/// the time constant (FAST, SLOW, otherwise equivalent) and Correction the form (NOCORR, NORM, STD)
/// the results are given in.
/// </summary>
public class EquipmentIndexes
{
    public string Integration { get; set; }
    public string Correction { get; set; } = "NOCORR";

    public double LASmax { get; set; } = double.NaN;
    public double LASmax_nT { get; set; } = double.NaN;
    public double LASmax_n { get; set; } = double.NaN;
    public double LAFmax { get; set; } = double.NaN;
    public double LAFmax_nT { get; set; } = double.NaN;
    public double LAFmax_n { get; set; } = double.NaN;
    public double LAeqmax { get; set; } = double.NaN;
    public double LAeqmax_nT { get; set; } = double.NaN;
    public double LAeqmax_n { get; set; } = double.NaN;
    public double LCSmax { get; set; } = double.NaN;
    public double LCSmax_nT { get; set; } = double.NaN;
    public double LCSmax_n { get; set; } = double.NaN;
    public double LCFmax { get; set; } = double.NaN;
    public double LCFmax_nT { get; set; } = double.NaN;
    public double LCFmax_n { get; set; } = double.NaN;
    public double LCeqmax { get; set; } = double.NaN;
    public double LCeqmax_nT { get; set; } = double.NaN;
    public double LCeqmax_n { get; set; } = double.NaN;

    public Dictionary<double, double> SpectreFast { get; set; } = new();
    public Dictionary<double, double> SpectreFast_nT { get; set; } = new();
    public Dictionary<double, double> SpectreFast_n { get; set; } = new();
    public Dictionary<double, double> SpectreSlow { get; set; } = new();
    public Dictionary<double, double> SpectreSlow_nT { get; set; } = new();
    public Dictionary<double, double> SpectreSlow_n { get; set; } = new();
    public Dictionary<double, double> SpectreEq { get; set; } = new();
    public Dictionary<double, double> SpectreEq_nT { get; set; } = new();
    public Dictionary<double, double> SpectreEq_n { get; set; } = new();

    /// <summary>Clears every level (to NaN, not computed) and every spectrum.</summary>
    public void Reset()
    {
        foreach (var p in GetType().GetProperties().Where(p => p.PropertyType == typeof(double)))
            p.SetValue(this, double.NaN);
        foreach (var p in GetType().GetProperties().Where(p => p.PropertyType == typeof(Dictionary<double, double>)))
            ((Dictionary<double, double>)p.GetValue(this)).Clear();
    }

    private string Suffisso => Correction switch { "NORM" => "_n", "STD" => "_nT", _ => "" };

    private double Livello(string nome) => (double)GetType().GetProperty(nome + Suffisso).GetValue(this);

    /// <summary>The symbol of the spectrum Integration and Correction choose, e.g. LSmax,nT.</summary>
    public string SpectreLabel => (Integration switch { "FAST" => "LFmax", "SLOW" => "LSmax", _ => "Leq" })
        + Suffisso.Replace("_", ",");

    /// <summary>The levels the limits apply to: LASmax for discontinuous and LAeq for continuous services.</summary>
    public Dictionary<IndexEnum, double> GetLevelIndexes() => new()
    {
        { IndexEnum.RasMax, Livello(nameof(LASmax)) },
        { IndexEnum.Raeq, Livello(nameof(LAeqmax)) },
    };

    /// <summary>The chosen spectrum at the given bands; NaN at a band it lacks.</summary>
    public double[] GetSpectreValues(double[] bands)
    {
        var nome = Integration switch { "FAST" => nameof(SpectreFast), "SLOW" => nameof(SpectreSlow), _ => nameof(SpectreEq) };
        var spettro = (Dictionary<double, double>)GetType().GetProperty(nome + Suffisso).GetValue(this);
        return bands.Select(b => spettro.TryGetValue(b, out var v) ? v : double.NaN).ToArray();
    }
}

/// <summary>A row of the Prospetto 1 tables of UNI EN ISO 16032: a level's symbol and its value.</summary>
public class Prospetto1Index
{
    public Prospetto1Index(string index, double value)
    {
        Index = index;
        Value = value;
    }

    public string Index { get; }
    public double Value { get; }
}

/// <summary>A time constant the equipment levels can be given for (FAST, SLOW or the equivalent level).</summary>
public class Integrazioni
{
    public string Integrazione { get; set; }
}

/// <summary>A form the equipment levels can be given in: as measured, normalised or standardised.</summary>
public class Correzioni
{
    public string Correzione { get; set; }
}

/// <summary>The measurement slots of a service equipment by index (= Id): 0 broadband, 1 the levels, 2 the reverberation, 3 the background.</summary>
public enum MisuraTipoEnum
{
    Normale = 1,
    Fondo = 3,
}
