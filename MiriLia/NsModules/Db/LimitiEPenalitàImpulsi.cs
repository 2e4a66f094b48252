namespace MiriLia.NsModules.Db;

/// <summary>Impulsive-noise penalty (Ki) found for a time slot.</summary>
public class LimitiEPenalitàImpulsi
{
    public string NomeFascia { get; set; }
    public double Penalità { get; set; }
}

/// <summary>Impulsive events of a source in a time slot, with the penalty they bring.</summary>
public class ImpulsiSorgente
{
    public LimitiEPenalitàImpulsi Penalty { get; set; }
}
