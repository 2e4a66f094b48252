namespace MiriLia.NsModules.ViewModel
{
    /// <summary>A row of the global spectra table: the band it gives the levels of.</summary>
    public class SpettriGlobaliView
    {
        public double Banda { get; set; }
    }
}
