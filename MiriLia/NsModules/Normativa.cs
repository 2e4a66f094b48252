using MiriLia.NsUtility;

namespace MiriLia.NsModules
{
    /// <summary>
    /// Reference standard of a project.
    /// </summary>
    public class Normativa
    {
        public string Name { get; set; }
        /// <summary>The territorial classes of the standard.</summary>
        public List<ClasseTerritoriale> ClassiTerritoriali { get; set; } = new List<ClasseTerritoriale>();
        /// <summary>Standard of the equal-loudness curves used by the tonal search.</summary>
        public PhonLevelNormative Iso { get; set; }
        /// <summary>Prominence (dB) over both adjacent bands that makes a tonal component (null: the search's own).</summary>
        public double? TonaleSpicco { get; set; }
        /// <summary>Tonal penalties of the corrected level.</summary>
        public PenaltyTonale PenaltyTonale { get; set; } = new PenaltyTonale();
        /// <summary>The standard's daily time slots (reference times of the LAeq,TR).</summary>
        public List<FasciaOraria> FasceOrarie { get; set; } = new List<FasciaOraria>();
    }

    public class PenaltyTonale
    {
        /// <summary>Penalty of a tonal component (dB; DM 16/3/1998: 3).</summary>
        public double Kt { get; set; } = 3;
        /// <summary>Extra penalty of a low-frequency tonal component, at night only (dB; DM 16/3/1998: 3).</summary>
        public double Kb { get; set; } = 3;
        /// <summary>Highest band (Hz) that counts as low frequency (DM 16/3/1998: 200).</summary>
        public double SogliaBassaFrequenza { get; set; } = 200;
    }
}
