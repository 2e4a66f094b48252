namespace MiriLia.NsModules.Db;

/// <summary>The levels kept for a source (and their spellings in the views).</summary>
public enum LivelliSorgente
{
    Leq,
    /// <summary>Weighted (broadband) Leq of an interval.</summary>
    LeqPond,
    LeqSel,
    LeqSpalmato,
    LeqSpalmatoSel,
    Lmax,
    Lmin,
    LmaxDateTime,
    LminDateTime,
    N,
    NumCampioni,
    Lpercentili,
    Percentili,
    DurataComplessiva,
    [TypeLivelliSorgente(TypeLivelliSorgente.TimeSpan)]
    DurataAttivazioni,
    RipetizioniSorgente,
    Laeq,
    AS,
    AF,
    MxAF,
    MnAF,
    [TypeLivelliSorgente(TypeLivelliSorgente.Double)]
    LAsp,
    [TypeLivelliSorgente(TypeLivelliSorgente.Double)]
    LAeP,
    [TypeLivelliSorgente(TypeLivelliSorgente.Double)]
    LAFMax,
    [TypeLivelliSorgente(TypeLivelliSorgente.Double)]
    LAFMin,
    [TypeLivelliSorgente(TypeLivelliSorgente.Time)]
    IstanteLAFMax,
    [TypeLivelliSorgente(TypeLivelliSorgente.Time)]
    IstanteLAFMin,
}
