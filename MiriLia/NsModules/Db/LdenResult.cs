using MiriLia.NsUtility;

namespace MiriLia.NsModules.Db;

public class LdenResult
{
    public Sorgente Sorgente { get; set; }
    /// <summary>The levels of each time slot.</summary>
    public List<LevelsForFascia> Levels { get; set; } = new();
    /// <summary>The whole-period levels; its L is the day-evening-night level.</summary>
    public LevelsForFascia Lden { get; set; } = new();
}

/// <summary>The levels of a source in one time slot (or in the whole period when Fascia is null).</summary>
public class LevelsForFascia
{
    public FasciaOraria Fascia { get; set; }
    /// <summary>Leq over the reference duration (0: no data).</summary>
    public double Leq { get; set; }
    /// <summary>Leq plus the slot's Lden penalty.</summary>
    public double L { get; set; }

    /// <summary>
    /// Reads the Leq that SetLivelli stored for parameterName and spreads it from the source time over
    /// durata (ticks): Leq + 10·lg(T_source / durata); L adds the slot's Lden penalty (0 without data). isRaggruppata is
    /// kept for the callers: each source is taken as one group of intervals.
    /// </summary>
    public void InitFromSourceLevels(Sorgente s, string parameterName, long durata, bool isRaggruppata)
    {
        Leq = 0;
        if (s.Livelli.TryGetValue(parameterName, out var livelli) && livelli.TryGetValue(LivelliSorgente.Leq, out var leq)
            && leq.FirstOrDefault() is double l && l != 0 && durata > 0)
        {
            Leq = l + 10 * Math.Log10((double)s.DurataComplessiva.Ticks / durata);
        }
        L = Leq == 0 ? 0 : Leq + (Fascia?.LdenModifier ?? 0);
    }
}
