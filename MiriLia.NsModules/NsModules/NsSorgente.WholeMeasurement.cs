using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;

namespace MiriLia.NsModules
{
    public partial class NsSorgente
    {
        /// <summary>
        /// The whole-measurement source of the document docId of project: its one interval spans the document's
        /// measurements; null when project has no such document.
        /// </summary>
        public static Sorgente GetSorgenteInteraMisura(string docId, NsProject project)
        {
            var intervallo = project?.NsDocs.FirstOrDefault(d => d.Id == docId)?.Intervallo;
            if (intervallo == null)
                return null;
            var sorgente = GetSorgenteInteraMisura(intervallo);
            sorgente.IstanteIniziale = intervallo.Start;
            sorgente.IstanteFinale = intervallo.End;
            sorgente.SetDurataComplessiva(intervallo.End - intervallo.Start);
            return sorgente;
        }
    }
}
