namespace MiriLia.NsUtility
{
    /// <summary>
    /// A series of spectra (or single values): one row of Values per timestamp, one column per band.
    /// </summary>
    public class TimeHistory
    {
        public string Name { get; set; }
        public DateTime[] Timestamps { get; set; } = [];
        public double[][] Values { get; set; } = [];
        /// <summary>Sampling period of the series.</summary>
        public double Period { get; set; }
        /// <summary>Peak value used when the series was filtered (0 when not filtered).</summary>
        public double ValoreSpicco { get; set; }
        public int Count => Timestamps.Length;
    }
}
