/*
 * Pairs a display label with a displayed-measurement type value.
 */
namespace MiriLia.NsModules.Model
{
    public class TipoMisuraVisualizzata
    {
        public string Label { get; set; } = null!;
        public TipoMisuraVisualizzataEnum Tipo { get; set; }
    }
}
