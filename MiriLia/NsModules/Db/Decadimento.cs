using MiriLia.NsUtility;

namespace MiriLia.NsModules.Db;

/// <summary>
/// Parts of a decay and the dynamic ranges its reverberation times are read over. The ranges lie in
/// the order ReverbTableVM walks them (DinamicaReferencedSchroeder, DinamicaSchroeder ... Dinamica;
/// EDT, T20, T30, TBest as an instrument writes its blocks); 0 is no range. Stored as a number.
/// </summary>
public enum SettoriDecadimento
{
    Decadimento,
    DinamicaReferencedSchroeder,
    DinamicaSchroeder,
    EDT,
    T10,
    T20,
    T30,
    TBest,
    DeterminationT10,
    DeterminationT20,
    DeterminationT30,
    DinamicaSoundInsulation,
    Dinamica,
    Plateau,
    RumoreDiFondo,
    RumoreInizioRilevamento,
    RumoreFineFadeUp,
    Global,
    Mean,
    Ottave,
    SettoriTerzi,
}

/// <summary>How a decay was obtained (interrupted noise or integrated impulse; the other names are aliases).</summary>
public enum DecayType
{
    NonSpecificata,
    Unknown = NonSpecificata,
    Sorgente,
    Source = Sorgente,
    ConstantTime = Sorgente,
    Integrale,
    Impulse = Integrale,
    SchroederReferenced = Integrale,
    Mixed,
    Spectral,
    GlobaleP,
}

/// <summary>Levels of a decay (dB) and the time sectors found on it.</summary>
public class ValoriDecadimento
{
    public ValoriDecadimento()
    {
    }

    public ValoriDecadimento(double scarto)
    {
        Scarto = scarto;
    }

    /// <summary>Drop below the maximum where the decay starts.</summary>
    public double Scarto { get; set; }
    public double Max { get; set; }
    /// <summary>Level the decay starts from.</summary>
    public double Start { get; set; }
    /// <summary>Levels that close the T10, T20, T30, T60 (60 dB below the start) and widest (DinamicaMax below the start) dynamic ranges.</summary>
    public double T10 { get; set; }
    public double T20 { get; set; }
    public double T30 { get; set; }
    public double T60 => Start - 60;
    public double Tmax => Start - DinamicaMax;
    /// <summary>T60 level of the reverberation line.</summary>
    public double T60Rev { get; set; }
    /// <summary>Widest dynamic range available above the background noise (dB).</summary>
    public double DinamicaMax { get; set; }
    /// <summary>
    /// Bottom level of each dynamic range the decay has a sector for (the reverberation plot draws to it):
    /// 10, 20, 30 dB below the start for T10, T20, T30 (and their Determination sectors), 10 dB below the
    /// maximum for EDT, Tmax for the other dynamics (T60 when no widest range was found, as for an
    /// instrument's decay, drawn down to T60).
    /// </summary>
    public Dictionary<SettoriDecadimento, double> DinamicaValue => Settori.Keys
        .Where(s => SettoriDecadimento.DinamicaReferencedSchroeder <= s && s <= SettoriDecadimento.Dinamica)
        .ToDictionary(s => s, s => s switch
        {
            SettoriDecadimento.T10 or SettoriDecadimento.DeterminationT10 => Start - 10,
            SettoriDecadimento.T20 or SettoriDecadimento.DeterminationT20 => Start - 20,
            SettoriDecadimento.T30 or SettoriDecadimento.DeterminationT30 => Start - 30,
            SettoriDecadimento.EDT => Max - 10,
            _ => DinamicaMax > 0 ? Tmax : T60,
        });
    public Dictionary<SettoriDecadimento, IntervalloDateTime> Settori { get; set; } = new();

    public ValoriDecadimento Copia() => new(Scarto)
    {
        Max = Max, Start = Start, T10 = T10, T20 = T20, T30 = T30, T60Rev = T60Rev, DinamicaMax = DinamicaMax,
        Settori = Settori.ToDictionary(s => s.Key, s => new IntervalloDateTime(s.Value))
    };
}

/// <summary>A decay of a measurement: its levels and sectors and one decay line per band.</summary>
public class Decadimento
{
    public Decadimento()
    {
    }

    public Decadimento(double scarto)
    {
        Valori = new ValoriDecadimento(scarto);
    }

    /// <summary>A deep copy.</summary>
    public Decadimento(Decadimento d)
    {
        Valori = d.Valori?.Copia();
        DecayLine = d.DecayLine.ToDictionary(l => l.Key, l => l.Value?.Copia());
        Intervallo = d.Intervallo == null ? null : new IntervalloDateTime(d.Intervallo.Start, d.Intervallo.End) { Id = d.Intervallo.Id };
        DecayType = d.DecayType;
        FromAttachment = d.FromAttachment;
    }

    public ValoriDecadimento Valori { get; set; } = new();
    /// <summary>The decay line of each band.</summary>
    public Dictionary<double, RettaDiDecadimento> DecayLine { get; set; } = new();
    public IntervalloDateTime Intervallo { get; set; }
    public DecayType DecayType { get; set; }
    /// <summary>True when the decay was read from a measurement attachment.</summary>
    public bool FromAttachment { get; set; }

    public Decadimento DeepCopy() => new(this);
}

/// <summary>
/// A decay line L(x) = Slope·x + Offset, x in OLE-automation days, L in dB; T60 is the x where it
/// reaches the T60 level and TempoDiRiverbero the time (ms) of a 60 dB drop, −60/Slope.
/// </summary>
public class RettaDiDecadimento
{
    const double MsPerGiorno = 86400000;

    public double Slope { get; set; }
    public double Offset { get; set; }
    public double Correlation { get; set; }
    public double Linearity { get; set; }
    public double T60 { get; set; }
    public double TempoDiRiverbero => Slope == 0 ? 0 : -60 / Slope * MsPerGiorno;

    public double Y(double x) => Slope * x + Offset;

    public double X(double y) => (y - Offset) / Slope;

    public RettaDiDecadimento Copia() => (RettaDiDecadimento)MemberwiseClone();

    /// <summary>The line through (x1, y1) and (x2, y2); T60 where it reaches the level livelloT60.</summary>
    public static RettaDiDecadimento FromDinamicaRect(double x1, double y1, double x2, double y2, double livelloT60)
    {
        var slope = (y2 - y1) / (x2 - x1);
        var retta = new RettaDiDecadimento { Slope = slope, Offset = y1 - slope * x1 };
        retta.T60 = retta.X(livelloT60);
        return retta;
    }

    /// <summary>
    /// Least-squares line of the levels y at the instants x, with the correlation coefficient; the T60
    /// level becomes the line's level at x0 less 60 dB, and T60 the instant the line reaches it.
    /// </summary>
    public static RettaDiDecadimento Regressione(double[] x, double[] y, double x0, ref double livelloT60)
    {
        double mx = x.Average(), my = y.Average();
        double sxy = x.Zip(y, (a, b) => (a - mx) * (b - my)).Sum();
        double sxx = x.Sum(a => (a - mx) * (a - mx)), syy = y.Sum(b => (b - my) * (b - my));
        var slope = sxy / sxx;
        var retta = new RettaDiDecadimento { Slope = slope, Offset = my - slope * mx, Correlation = sxy / Math.Sqrt(sxx * syy) };
        livelloT60 = retta.Y(x0) - 60;
        retta.T60 = retta.X(livelloT60);
        return retta;
    }
}
