namespace MiriLia.NsModules
{
    /// <summary>
    /// Main is pinned to 0, so it is the value a default or uninitialised LayoutConfig takes. If
    /// saved layouts are keyed by this value, inserting members before the last one shifts their
    /// numbers.
    /// </summary>
    public enum LayoutConfig
    {
        /// <summary>
        /// Layout associato alla schermata principale.
        /// </summary>
        Main = 0,

        /// <summary>
        /// Layout associato alla schermata di analisi della Smart Sensation.
        /// </summary>
        Impulse,

        /// <summary>
        /// Layout associato alla schermata di analisi spettrale della Smart Sensation.
        /// </summary>
        DockingSpectral,

        /// <summary>
        /// Layout associato alla schermata IsolamentoLivelliSorgente.
        /// </summary>
        IsolationLevels,

        /// <summary>
        /// Layout associato alla schermata dei risultati spettrali di NsIsolation.
        /// </summary>
        SpectralResult,

        /// <summary>
        /// Layout associato al docking dell'analisi di NsIsolation.
        /// </summary>
        ANALISI_DOCKING,
    }
}
