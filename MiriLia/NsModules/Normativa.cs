using MiriLia.NsUtility;

namespace MiriLia.NsModules
{
    /// <summary>
    /// Reference standard of a project.
    /// </summary>
    public class Normativa
    {
        /// <summary>Standard of the equal-loudness curves used by the tonal search.</summary>
        public PhonLevelNormative Iso { get; set; }
    }
}
