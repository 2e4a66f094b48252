using System.Linq;
using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.Model
{
    public partial class NsDocument
    {
        /// <summary>How the document's impulses are drawn.</summary>
        public ImpostazioniImpulsi Impulsi => Internal.Impulsi;

        /// <summary>
        /// The source that marks the document's impulses (named as the impulse series), among the document's sources
        /// and then the project's (where the program adds every new source); null when none.
        /// </summary>
        public NsSorgente SorgenteImpulsi =>
            Sorgenti.Concat(Project?.Sorgenti ?? []).FirstOrDefault(s => s.Name == TimeSerie.NAME_SERIE_IMPULSE || s.Name == TimeSerie.NAME_SERIE_IMPULSE_ENG);
    }
}
