/*
 * Puts the sources-per-period table into the report: the view's GetExcelStreamFunc writes a
 * spreadsheet into a memory stream, whose bytes go to TabReport as a table; enabled only once that
 * function is set.
 */
using System.IO;
using MiriLia.NsModules.Legacy;
using Newtonsoft.Json;

namespace MiriLia.NsModules.ViewModel
{
    public partial class SorgentiPerPeriodoVM
    {
        private RelayCommand _reportTabellaCommand;

        /// <summary>The button DefReportButtonTable of its view: the table (GetExcelStreamFunc) into the report.</summary>
        [JsonIgnore]
        public RelayCommand ReportTabellaCommand => _reportTabellaCommand ??= new RelayCommand(_ =>
        {
            using var stream = new MemoryStream();
            GetExcelStreamFunc(stream);
            MainVM.TabReport.AggiungiAlReport(stream.ToArray(), (s, t) => s.AggiungiTabella(t));
        }, _ => GetExcelStreamFunc != null);
    }
}
