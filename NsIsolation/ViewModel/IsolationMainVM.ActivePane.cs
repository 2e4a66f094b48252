using System.Linq;
using MiriLia.NsModules.Model;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public partial class IsolationMainVM
    {
        /// <summary>
        /// The pane with this Uid (and Tag) was brought to front: its partition or equipment analysis, its unit review,
        /// its report preview (Tag: unit id followed by element id) or its measurement's plot (Tag: the measurement) becomes the active one.
        /// </summary>
        public void AttivaPane(string uid, object tag)
        {
            if (Partitions.Values.FirstOrDefault(a => a.Id == uid) is { } analisi && !ReferenceEquals(AnalisiAttiva, analisi))
                ApriPartizione(analisi.Partition, null);
            else if (Equipments.Values.FirstOrDefault(a => a.Id == uid) is { } impianto && !ReferenceEquals(AnalisiAttiva, impianto))
                ApriImpianto(impianto.Equipment);
            else if (tag is string unitId && UnitReviews.TryGetValue(unitId, out var review) && !ReferenceEquals(ReviewAttiva, review))
                ApriRevisione(review.Unit);
            else if (tag is string reportId && Reports.TryGetValue(reportId, out var report) && !ReferenceEquals(ReportAttivo, report))
                ReportAttivo = report;
            else if (tag is Misura misura && ProcessingTab.GetPlot(misura) is { } plot && !ReferenceEquals(Plot, plot))
            {
                MisuraSelected = misura;
                Plot = plot;
            }
        }
    }
}
