using System.Linq;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public partial class IsolationMainVM
    {
        /// <summary>The pane with this Uid (and Tag) was brought to front: its partition or equipment analysis, or its unit review, becomes the active one.</summary>
        public void AttivaPane(string uid, object tag)
        {
            if (Partitions.Values.FirstOrDefault(a => a.Id == uid) is { } analisi && !ReferenceEquals(AnalisiAttiva, analisi))
                ApriPartizione(analisi.Partition, null);
            else if (Equipments.Values.FirstOrDefault(a => a.Id == uid) is { } impianto && !ReferenceEquals(AnalisiAttiva, impianto))
                ApriImpianto(impianto.Equipment);
            else if (tag is string unitId && UnitReviews.TryGetValue(unitId, out var review) && !ReferenceEquals(ReviewAttiva, review))
                ApriRevisione(review.Unit);
        }
    }
}
