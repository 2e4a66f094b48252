using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.Model
{
    public partial class NsDocument
    {
        private Dictionary<string, List<NsStatistics>> _statisticsEvents;

        /// <summary>
        /// The level statistics in time of each statistics measurement of the document, by its name: one row per
        /// sample of its stored series (read when first asked).
        /// </summary>
        public Dictionary<string, List<NsStatistics>> StatisticsEvents => _statisticsEvents ??= Misure
            .Where(m => m.Metadata is StatisticsTimeMeasureDoc)
            .GroupBy(m => m.Name)
            .ToDictionary(g => g.Key, g => Statistiche(g.First()));

        private static List<NsStatistics> Statistiche(Misura misura)
        {
            if (misura.MainTimeHistory == null || misura.MainTimeHistory.Count == 0)
                misura.LoadTimeHistory();
            var serie = misura.MainTimeHistory;
            var cfg = (StatisticsTimeMeasureDoc)misura.Metadata;
            return serie.Timestamps.Select((t, i) => new NsStatistics(cfg, new StatisticsTimeValue { Timestamp = t, Values = [serie.Values[i]] })).ToList();
        }
    }
}
