namespace MiriLia.NsModules.Model
{
    /// <summary>
    /// Report sections. None of the members has an explicit value, so inserting one mid-list
    /// renumbers those after it.
    /// </summary>
    public enum ReportSectionType
    {
        /// <summary>
        /// Grafici principali, Time History, Cursori, Scale Grafiche.
        /// </summary>
        Grafici,

        /// <summary>
        /// Tabelle dei risultati (LAeq, LC, LW, sorgenti, analisi).
        /// </summary>
        Tabelle,

        /// <summary>
        /// Sezione di conclusioni ed eventuale onus probandi.
        /// </summary>
        AnalisiAmbientali,

        /// <summary>
        /// Analisi di periodo diurno, notturno, limiti normativi.
        /// </summary>
        LAeqTR,

        /// <summary>
        /// Analisi del periodo di massimo rumore.
        /// </summary>
        PeriodoMaggiorRumore,

        /// <summary>
        /// Descrittore Lden.
        /// </summary>
        Lden,

        /// <summary>
        /// Statistiche, MAX, MIN, Risposte Impulsive, Picchi, Tempi di Esposizione.
        /// </summary>
        Statistiche,

        /// <summary>
        /// Informazioni da inserire quando è stata inserita una o più sorgenti.
        /// </summary>
        LivelliSorgente,
    }
}
