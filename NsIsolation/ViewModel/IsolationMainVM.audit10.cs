using System.Linq;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public partial class IsolationMainVM
    {
        /// <summary>The pane with this Uid was brought to front: its partition or equipment analysis becomes the active one.</summary>
        public void AttivaPane(string uid)
        {
            if (Partitions.Values.FirstOrDefault(a => a.Id == uid) is { } analisi && !ReferenceEquals(AnalisiAttiva, analisi))
                ApriPartizione(analisi.Partition, null);
            else if (Equipments.Values.FirstOrDefault(a => a.Id == uid) is { } impianto && !ReferenceEquals(AnalisiAttiva, impianto))
                ApriImpianto(impianto.Equipment);
        }
    }
}
