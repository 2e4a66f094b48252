using MiriLia.NsModules.Legacy;

namespace MiriLia.NsModules.ViewModel
{
    public partial class TabReportVM
    {
        /// <summary>
        /// The "add to report" button of an analysis screen or a view: its table or picture (none when its export
        /// failed: null or an empty table) goes into the report's first section (made with the first one) through
        /// aggiungi, which gives the placeholder of the Word template that takes it; the user is told that placeholder.
        /// </summary>
        public void AggiungiAlReport<T>(T contenuto, Func<ReportTemplate, T, string> aggiungi) where T : class
        {
            if (contenuto == null || contenuto is byte[] { Length: 0 })
                return;
            if (Sezioni.Count == 0)
                Sezioni.Add(new ReportTemplate());
            MainVM.ShowInfo($"Report: {aggiungi(Sezioni[0], contenuto)}");
        }
    }
}
