using MiriLia.NsUtility;

namespace MiriLia.NsModules.Db
{
    public partial class Sorgente
    {
        /// <summary>The intervals of the audio recordings the source holds (null for a source that is not the audio one).</summary>
        public List<IntervalloDateTime> AudioSignal => IsAudio ? Intervalli : null;
    }
}
