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
    DurataAttivazioni,
    RipetizioniSorgente,
    Laeq,
    AS,
    AF,
    MxAF,
    MnAF,
    LAsp,
    LAeP,
    LAFMax,
    LAFMin,
    IstanteLAFMax,
    IstanteLAFMin,
}
