namespace MiriLia.NsModules.Interfaces
{
    /// <summary>
    /// The tonal components found in one document.
    /// </summary>
    public class ComponentiTonali
    {
        public List<SingolaTonale> TonaliSingole { get; set; } = new List<SingolaTonale>();
        public string DocumentId { get; set; }
        /// <summary>Upper limit in Hz of the low-frequency penalty (0 takes the engine's).</summary>
        public int LowFrequency { get; set; }
        /// <summary>Minimum duration of a tone for the penalty.</summary>
        public TimeSpan MinDurataPenalty { get; set; }
    }
}
