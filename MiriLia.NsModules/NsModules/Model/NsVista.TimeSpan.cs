using System.Linq;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Model
{
    public partial class NsVista
    {
        /// <summary>The time the window spans: from the first to the last instant of its measurements (null when it shows none).</summary>
        public IntervalloDateTime IntervalloTempo =>
            MisureAssociate.Count == 0 ? null : new IntervalloDateTime(MisureAssociate.Min(m => m.FirstTimeStamp), MisureAssociate.Max(m => m.LastTimeStamp));
    }
}
