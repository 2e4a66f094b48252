/*
 * View model for a statistics view. It holds the analysis results and, for a single percentile
 * analysis, the list of percentile labels. Removing a cursor also removes the cursor with the same
 * name from each result.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;
using System.Collections.Generic;
using System.Linq;

namespace MiriLia.NsModules.Model
{
    public class NsVistaStatistica : NsVistaBase
    {
        public NsVistaStatistica(List<AnalisiStatisticaResult> statistiche, NsProject project)
        {
            Statistiche = statistiche;

            // The list is filled only for exactly one result of type Percentile. Each percentile p
            // becomes the pair (p, "Lp"); for example, 90 gives (90, "L90"). In every other case
            // the list stays empty.
            if (statistiche.Count == 1 && statistiche[0].Type == StatisticType.Percentile)
            {
                PercentiliPerPeriodo = statistiche[0].Parameters.Percentili.Select(p => new KeyValuePair<double, string>(p, $"L{p}")).ToList();
            }
        }

        #region Data

        private List<KeyValuePair<double, string>> _percentiliPerPeriodo = new List<KeyValuePair<double, string>>();
        public List<AnalisiStatisticaResult> Statistiche { get; set; }

        public List<KeyValuePair<double, string>> PercentiliPerPeriodo
        {
            get { return _percentiliPerPeriodo; }
            set { _percentiliPerPeriodo = value; OnPropertyChanged(nameof(PercentiliPerPeriodo)); }
        }

        #endregion

        internal override void RemoveCursor(NsCursor c)
        {
            base.RemoveCursor(c);

            // Cursors are matched by Name, and only the first match in each result is removed.
            foreach (AnalisiStatisticaResult stat in Statistiche)
            {
                var cur = stat.Cursors.FirstOrDefault(cur => cur.Name == c.Name);
                if (cur != null)
                    stat.Cursors.Remove(cur);
            }
        }
    }
}
