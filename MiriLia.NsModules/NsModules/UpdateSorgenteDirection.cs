namespace MiriLia.NsModules
{
    /// <summary>
    /// Direzione della modifica effettuata sulla tabella delle sorgenti di analisi.
    /// </summary>
    public enum UpdateSorgenteDirection
    {
        /// <summary>
        /// Modifica di Inizio dal lato del punto sinistro.
        /// </summary>
        StartLeft,

        /// <summary>
        /// Modifica di Inizio dal lato del punto destro.
        /// </summary>
        StartRight,

        /// <summary>
        /// Modifica di Fine dal lato del punto destro.
        /// </summary>
        EndRight,

        /// <summary>
        /// Modifica di Fine dal lato del punto sinistro.
        /// </summary>
        EndLeft,
    }
}
