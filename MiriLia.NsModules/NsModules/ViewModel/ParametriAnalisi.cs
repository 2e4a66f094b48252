using MiriLia.NsModules.Model;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The measured parameters an analysis of the project can run on, as its settings list them: each
    /// document's name as a title row (not selectable), then the document's measurements (without the spectra
    /// when spettri is false: the levels of a source read one value per sample).
    /// </summary>
    public static class ParametriAnalisi
    {
        public static List<NsMisuraView> Elenca(NsProject project, bool spettri = true)
        {
            var parametri = new List<NsMisuraView>();
            foreach (var documento in project?.NsDocs ?? [])
            {
                parametri.Add(new NsMisuraView(documento.Id, documento.Name) { IsTitolo = true, IsSelezionabile = false });
                parametri.AddRange(documento.Misure.Where(m => spettri || m.Metadata is not Db.OctaveMeasureDoc).Select(m => new NsMisuraView(m, null)));
            }
            return parametri;
        }

        /// <summary>The row of the measurement selected in the program, else the first measurement.</summary>
        public static NsMisuraView Iniziale(List<NsMisuraView> parametri, Misura selezionata) =>
            parametri.FirstOrDefault(p => !p.IsTitolo && p.Misura == selezionata) ?? parametri.FirstOrDefault(p => !p.IsTitolo);

        /// <summary>The measurement of the row with its samples loaded.</summary>
        public static Misura Caricata(NsMisuraView parametro)
        {
            var misura = parametro.Misura;
            if (misura.MainTimeHistory == null || misura.MainTimeHistory.Count == 0)
                misura.LoadTimeHistory();
            return misura;
        }
    }
}
