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

    /// <summary>The total activation time (attivazioni) or the total duration of the rows.</summary>
    public static TimeSpan Durata(IEnumerable<RiassuntoElement> elementi, bool attivazioni) =>
        TimeSpan.FromTicks(elementi.Sum(e => (attivazioni ? e.Sorgente.DurataAttivazioneNelPeriodo : e.Sorgente.DurataComplessiva).Ticks));
}
