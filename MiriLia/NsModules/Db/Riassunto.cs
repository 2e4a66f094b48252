using MiriLia.NsUtility;

namespace MiriLia.NsModules.Db;

/// <summary>How a level of the sources summary is shown.</summary>
public enum TypeLivelliSorgente
{
    Double,
    Int,
    Time,
    TimeSpan,
}

/// <summary>Marks a LivelliSorgente member that the sources summary shows, with the kind of its value.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class TypeLivelliSorgenteAttribute(TypeLivelliSorgente typeLivello) : Attribute
{
    public TypeLivelliSorgente TypeLivello { get; } = typeLivello;
}

/// <summary>A measured parameter (a series of the document) in the sources summary.</summary>
public class RiassuntoParametro
{
    public string Id { get; set; }
    public string Name { get; set; }
    /// <summary>Frequency weighting of the parameter ("A", "C", "Z"...).</summary>
    public string Ponderazione { get; set; }

    /// <summary>The level's label with the parameter's weighting in place of A (e.g. LAFMax of a C series: LCFMax).</summary>
    public string GetLabelParametro(LivelliSorgente livello)
    {
        var label = livello.ToString();
        return string.IsNullOrEmpty(Ponderazione) ? label : label.Replace("LA", "L" + Ponderazione);
    }
}

/// <summary>A row of the sources summary: a source (or its part in one period) and the parameters it was computed on.</summary>
public class RiassuntoElement
{
    public Sorgente Sorgente { get; set; }
    public List<RiassuntoParametro> Parametri { get; set; } = [];

    private static IEnumerable<(RiassuntoElement Elemento, Dictionary<LivelliSorgente, object> Livelli)> Con(
        IEnumerable<RiassuntoElement> elementi, string parametroId, LivelliSorgente livello) =>
        elementi.Select(e => (e, e.Sorgente.LivelliSingoli.GetValueOrDefault(parametroId)))
            .Where(e => e.Item2?.ContainsKey(livello) == true);

    /// <summary>
    /// The Leq of all the rows together: their LAeP averaged as energy, each weighted by its
    /// activation time, 10·lg(Σ tᵢ·10^(Lᵢ/10) / Σ tᵢ); 0 when no row has time.
    /// </summary>
    public static double LeqComplessivo(IEnumerable<RiassuntoElement> elementi, string parametroId)
    {
        var righe = Con(elementi, parametroId, LivelliSorgente.LAeP).ToList();
        var tempo = righe.Sum(r => r.Elemento.Sorgente.DurataAttivazioneNelPeriodo.TotalSeconds);
        if (tempo <= 0)
            return 0;
        var energia = righe.Sum(r => r.Elemento.Sorgente.DurataAttivazioneNelPeriodo.TotalSeconds * Math.Pow(10, (double)r.Livelli[LivelliSorgente.LAeP] / 10));
        return 10 * Math.Log10(energia / tempo);
    }

    /// <summary>The highest LAFMax (massimo) or the lowest LAFMin of the rows, with its instant; null when none.</summary>
    public static (double Livello, DateTime Istante)? Estremo(IEnumerable<RiassuntoElement> elementi, string parametroId, bool massimo)
    {
        var (livello, istante) = massimo ? (LivelliSorgente.LAFMax, LivelliSorgente.IstanteLAFMax) : (LivelliSorgente.LAFMin, LivelliSorgente.IstanteLAFMin);
        var righe = Con(elementi, parametroId, livello).Select(r => ((double)r.Livelli[livello], (DateTime)r.Livelli[istante])).ToList();
        if (righe.Count == 0)
            return null;
        return massimo ? righe.MaxBy(r => r.Item1) : righe.MinBy(r => r.Item1);
    }

    /// <summary>The total activation time (attivazioni) or the total duration of the rows (a source's periods in place of its whole row).</summary>
    public static TimeSpan Durata(IEnumerable<RiassuntoElement> elementi, bool attivazioni) =>
        TimeSpan.FromTicks(elementi.Where(e => e.Sorgente.IsPartial || !elementi.Any(p => p.Sorgente.IsPartial && p.Sorgente.Id == e.Sorgente.Id))
            .Sum(e => (attivazioni ? e.Sorgente.DurataAttivazioneNelPeriodo : e.Sorgente.DurataComplessiva).Ticks));

    /// <summary>
    /// A row of the summary: the levels of the source (Analisi.AnalisiSorgenti.SetLivelli) on each parameter
    /// (with the name of its series and the series) and the percentiles asked; a period keeps its bounds.
    /// </summary>
    public static RiassuntoElement Calcola(Sorgente sorgente, IEnumerable<(RiassuntoParametro Parametro, string Serie, TimeHistory Misura)> parametri, List<double> percentili)
    {
        var (inizio, fine) = (sorgente.IstanteIniziale, sorgente.IstanteFinale);
        var elemento = new RiassuntoElement { Sorgente = sorgente };
        foreach (var (parametro, serie, misura) in parametri)
        {
            Model.Analisi.AnalisiSorgenti.SetLivelli(new Interfaces.SetLivelliParameters(sorgente, serie, parametro.Id, misura.Period,
                UnitàDiMisura.dB, [], null, null, false, null, misura, true, percentili));
            elemento.Parametri.Add(parametro);
        }
        if (sorgente.IsPartial)
            (sorgente.IstanteIniziale, sorgente.IstanteFinale) = (inizio, fine);
        return elemento;
    }

    /// <summary>The level of the per-period summary that each time-history level shows (Laeq: the Leq, MxAF/MnAF: the highest/lowest fast level).</summary>
    public static readonly Dictionary<LivelliSorgente, LivelliSorgente> LivelliTimeHistory = new()
    {
        { LivelliSorgente.Laeq, LivelliSorgente.LAeP }, { LivelliSorgente.MxAF, LivelliSorgente.LAFMax }, { LivelliSorgente.MnAF, LivelliSorgente.LAFMin },
    };

    /// <summary>
    /// A level of a source along its periods as a time history of the given period (ms): one sample for each
    /// period row of the source (IsPartial, same Id), stamped at the period's end; periods without the level are left out.
    /// </summary>
    public static TimeHistory SerieDeiPeriodi(IEnumerable<RiassuntoElement> elementi, string sorgenteId, string parametroId, LivelliSorgente livello, double periodo)
    {
        var righe = LivelliTimeHistory.TryGetValue(livello, out var calcolato)
            ? Con(elementi.Where(e => e.Sorgente.IsPartial && e.Sorgente.Id == sorgenteId), parametroId, calcolato).ToList()
            : [];
        return new TimeHistory
        {
            Period = periodo,
            Timestamps = righe.Select(r => r.Elemento.Sorgente.IstanteFinale).ToArray(),
            Values = righe.Select(r => new[] { Convert.ToDouble(r.Livelli[calcolato]) }).ToArray()
        };
    }
}
