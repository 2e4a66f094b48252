namespace MiriLia.NsModules.ViewModel
{
    /// <summary>Settings of a statistical analysis; the type names the layout of the tab that shows its results.</summary>
    public class ConfAnalisiStatisticaVM
    {
        public enum ConfStatisticaType
        {
            Std,
            ProfiloTemporale,
            Spectral,
            ProfiloSpectral,
        }
    }
}
