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

    /// <summary>
    /// The impulsive-noise penalty of source s in slot fo (DM 16/3/1998: Ki = 3 dB when the impulses repeat at
    /// least 10 times in an hour by day, 2 at night): the impulses are the intervals of impulsi, the document's
    /// impulse source, that start in the source's time inside the slot; null when they don't repeat so.
    /// </summary>
    public static ImpulsiSorgente Penalità(Sorgente s, Sorgente impulsi, NsUtility.FasciaOraria fo)
    {
        var tempo = s.Intervalli?.SelectMany(i => fo.Maschera(i)).Select(m => m.Intervallo).ToList() ?? [];
        var perOra = impulsi?.Intervalli?.Where(i => NsUtility.IntervalloDateTime.PointIn(tempo, i.Start, true))
            .GroupBy(i => i.Start.Date.AddHours(i.Start.Hour)).Select(g => g.Count()).DefaultIfEmpty().Max() ?? 0;
        return perOra >= (fo.Diurna ? 10 : 2) ? new ImpulsiSorgente { Penalty = new LimitiEPenalitàImpulsi { NomeFascia = fo.Name, Penalità = 3 } } : null;
    }
}
