using MiriLia.NsModules.Legacy;

namespace MiriLia.NsModules.ViewModel
{
    public partial class TabReportVM
    {
        /// <summary>
        /// The "add to report" button of an analysis screen: its table (empty when its export failed) goes into the
        /// report's first section (made with the first table) through aggiungi, which gives the placeholder of the
        /// Word template that takes it; the user is told that placeholder.
        /// </summary>
        public void AggiungiAlReport(byte[] tabella, Func<ReportTemplate, byte[], string> aggiungi)
        {
            if (!(tabella?.Length > 0))
                return;
            if (Sezioni.Count == 0)
                Sezioni.Add(new ReportTemplate());
            MainVM.ShowInfo($"Report: {aggiungi(Sezioni[0], tabella)}");
        }
    }
}
