using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Footer of a LAeq,TR column of the events table: the sources' levels added as energy,
    /// 10·lg Σ 10^(Lᵢ/10), for one day (ticks of its midnight) and time slot, or (day -1) of the
    /// sources' Leq over the whole measurement; 0 when no source has a level there.
    /// </summary>
    public class AggregateLeqEventsFunction : AggregateFunction<NsLaeqTR, double>
    {
        public AggregateLeqEventsFunction(long giorno, string fascia)
        {
            AggregationExpression = items => Somma(items, giorno, fascia);
        }

        private static double Somma(IEnumerable<NsLaeqTR> items, long giorno, string fascia)
        {
            var livelli = items.Select(l => giorno < 0
                    ? (l.Sorgente?.Sorgente?.Livelli.GetValueOrDefault(l.Misura?.Id ?? string.Empty)?.GetValueOrDefault(LivelliSorgente.Leq)?.FirstOrDefault() as double? ?? 0)
                    : (l.LaeqTRPerSorgente.Date.GetValueOrDefault(giorno)?.FasciaOrariaName.GetValueOrDefault(fascia)?.LaeqSEL ?? 0))
                .Where(l => l > 0).ToList();
            return livelli.Count == 0 ? 0 : 10 * Math.Log10(livelli.Sum(l => Math.Pow(10, l / 10)));
        }
    }

    /// <summary>Footer of an occurrences column: the events of all the sources in the day and slot (day -1: all their intervals).</summary>
    public class AggregateOccorenzeEventsFunction : AggregateFunction<NsLaeqTR, int>
    {
        public AggregateOccorenzeEventsFunction(long giorno, string fascia)
        {
            AggregationExpression = items => items.Sum(l => giorno < 0
                ? (l.Sorgente == null ? 0 : l.Sorgente.Sorgente.Ripetizioni)
                : (l.LaeqTRPerSorgente.Date.ContainsKey(giorno) && l.LaeqTRPerSorgente.Date[giorno].FasciaOrariaName.ContainsKey(fascia)
                    ? l.LaeqTRPerSorgente.Date[giorno].FasciaOrariaName[fascia].Ripetizioni : 0));
        }
    }
}
