using System.Collections.ObjectModel;
using System.Linq;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;

namespace MiriLia.NsModules.ViewModel
{
    public partial class PlotTableVM
    {
        /// <summary>
        /// Fills the table with the values of the measurements the active view shows (those of doc only, when given;
        /// only the one named parameterName, when given): one row per instant, one column per measurement.
        /// </summary>
        public virtual void SetTable(NsDocument doc = null, string parameterName = null)
        {
            var misure = (MainVM?.VistaAttiva?.MisureAssociate ?? new List<Misura>())
                .Where(m => (doc == null || m.Document?.Id == doc.Id) && (parameterName == null || m.Name == parameterName) && m.MainTimeHistory?.Count > 0).ToList();
            Headers = misure.Select(m => m.Name).ToList();
            TimeHistory = new ObservableCollection<NsTablePlot>(misure.SelectMany(m => m.MainTimeHistory.Timestamps).Distinct().OrderBy(t => t)
                .Select(t => new NsTablePlot
                {
                    TimeStamp = t,
                    Values = misure.Select(m =>
                    {
                        int i = System.Array.IndexOf(m.MainTimeHistory.Timestamps, t);
                        return new TablePlotCell { CellValue = i < 0 ? new List<double>() : m.MainTimeHistory.Values[i].ToList() };
                    }).ToList(),
                }));
        }
    }
}
