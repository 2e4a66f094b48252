namespace MiriLia.NsModules.Model
{
    /// <summary>
    /// Tipologia di Time History visualizzato in grafica.
    /// </summary>
    public enum TipoMisuraVisualizzataEnum
    {
        /// <summary>
        /// Indica la visualizzazione del Time History principale.
        /// </summary>
        Main,

        /// <summary>
        /// Rappresenta il Filtro Spicco al posto del Time History principale.
        /// </summary>
        FiltroSpicco,
    }
}
