using MiriLia.NsUtility;

namespace MiriLia.NsModules
{
    /// <summary>One interval of a source, over the stored interval.</summary>
    public class IntervalloSorgente
    {
        public IntervalloSorgente(IntervalloDateTime intervallo) => Internal = intervallo;

        public IntervalloDateTime Internal { get; }
    }
}
