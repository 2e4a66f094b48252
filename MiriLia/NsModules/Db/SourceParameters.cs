using MiriLia.NsUtility;

namespace MiriLia.NsModules.Db;

/// <summary>Settings of a source search (time filter, thresholds, events, background check).</summary>
public class SourceParameters
{
    public SourceParameters()
    {
    }

    /// <summary>A copy whose thresholds can be changed without touching the original.</summary>
    public SourceParameters(SourceParameters p)
    {
        SorgenteName = p.SorgenteName;
        MisuraPrincipale = p.MisuraPrincipale;
        MisuraPrincipaleCaricata = p.MisuraPrincipaleCaricata;
        MisuraRiferimento = p.MisuraRiferimento;
        FiltroTime = p.FiltroTime;
        Maschere = p.Maschere;
        SoglieAttivazione = new Intervallo<double> { Start = p.SoglieAttivazione.Start, End = p.SoglieAttivazione.End };
        SogliaDisattivazione = p.SogliaDisattivazione;
        Polarità = p.Polarità;
        BandsParameters = p.BandsParameters;
        SogliaEvento = p.SogliaEvento;
        EventoConnesso = p.EventoConnesso;
        FiltroDurata = p.FiltroDurata;
        MinimaDifferenzaRumore = p.MinimaDifferenzaRumore;
        CalcolaRumore = p.CalcolaRumore;
        PreTrigger = p.PreTrigger;
        PostTrigger = p.PostTrigger;
    }

    public string SorgenteName { get; set; }
    /// <summary>Name of the series searched.</summary>
    public string MisuraPrincipale { get; set; }
    /// <summary>The searched series when already loaded (otherwise it is read from the database).</summary>
    public TimeHistory MisuraPrincipaleCaricata { get; set; }
    /// <summary>Reference series for relative thresholds (none: absolute thresholds).</summary>
    public string MisuraRiferimento { get; set; }
    public List<IntervalloDateTime> FiltroTime { get; set; } = new();
    public List<IntervalloDateTime> Maschere { get; set; } = new();
    /// <summary>Activation threshold (Start) and, when End &gt; 0, the upper bound of the active range.</summary>
    public Intervallo<double> SoglieAttivazione { get; set; } = new();
    public double SogliaDisattivazione { get; set; }
    /// <summary>True: active above the thresholds; false: below.</summary>
    public bool Polarità { get; set; } = true;
    public BandsParameters BandsParameters { get; set; } = new();
    /// <summary>Event search: drop below each interval's maximum (0: no event search).</summary>
    public double SogliaEvento { get; set; }
    public bool EventoConnesso { get; set; }
    public TimeSpan FiltroDurata { get; set; }
    /// <summary>Least excess of the event Leq over the background Leq (0: no check).</summary>
    public double MinimaDifferenzaRumore { get; set; }
    public bool CalcolaRumore { get; set; }
    public TimeSpan PreTrigger { get; set; }
    public TimeSpan PostTrigger { get; set; }

    public override string ToString() =>
        $"{MisuraPrincipale}: {SoglieAttivazione.Start}-{SoglieAttivazione.End} dB, {FiltroTime.Count} filtri, durata >= {FiltroDurata}";
}

/// <summary>Thresholds set on single bands of a spectral series.</summary>
public class BandsParameters
{
    public List<double> Bands { get; set; } = new();
    public List<BandSourceSelector> SoglieSuBanda { get; set; } = new();
    /// <summary>True: every band must be active (AND); false: any band (OR).</summary>
    public bool SelectorAnd { get; set; }
}

public class BandSourceSelector
{
    /// <summary>Centre frequency of the band.</summary>
    public double Value { get; set; }
    /// <summary>Activation (Start) and deactivation (End) thresholds.</summary>
    public Intervallo<double> Soglie { get; set; } = new();
}
