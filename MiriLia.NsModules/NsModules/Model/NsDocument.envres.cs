using System.Linq;
using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.Model
{
    public partial class NsDocument
    {
        /// <summary>How the document's impulses are drawn.</summary>
        public ImpostazioniImpulsi Impulsi => Internal.Impulsi;

        /// <summary>The source of the document that marks its impulses (named as the impulse series), null when none.</summary>
        public NsSorgente SorgenteImpulsi =>
            Sorgenti.FirstOrDefault(s => s.Name == TimeSerie.NAME_SERIE_IMPULSE || s.Name == TimeSerie.NAME_SERIE_IMPULSE_ENG);
    }
}
