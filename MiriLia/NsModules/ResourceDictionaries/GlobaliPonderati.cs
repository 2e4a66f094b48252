using System.Collections.Generic;
using System.Linq;

namespace MiriLia.NsModules.ResourceDictionaries
{
    /// <summary>
    /// Global levels of a spectrum, one per frequency weighting (e.g. "A", "C", "Z"), in the order
    /// they were computed.
    /// </summary>
    public class GlobaliPonderati
    {
        public Dictionary<string, double> Valori { get; } = new Dictionary<string, double>();

        /// <summary>The unweighted (Z) global level.</summary>
        public double Z => Valori["Z"];

        public double[] ToArray() => Valori.Values.ToArray();

        /// <summary>True for the global levels drawn in full (as bars), false for those drawn as a line over them.</summary>
        public bool FullView { get; set; }
    }
}
