/*
 * Holds one source's per-day results and converts the whole map to and from its legacy
 * counterpart, handing each day to NsLaeqTRPerSorgenteGiorno.
 */
using MiriLia.NsModules.Legacy;
using System.Collections.Generic;
using System.Linq;

namespace MiriLia.NsModules.Model
{
    public class NsLaeqTRPerSorgente
    {
        /// <summary>
        /// Keyed by the Ticks of each day's reference date, as built by LaeqTRPerPeriodo.
        /// </summary>
        public Dictionary<long, NsLaeqTRPerSorgenteGiorno> Date { get; set; } = [];

        public LegacyNsLaeqTRPerSorgente GetReport()
        {
            return new LegacyNsLaeqTRPerSorgente()
            {
                Date = Date.ToDictionary(pair => pair.Key, pair => pair.Value.GetReport())
            };
        }
        internal static NsLaeqTRPerSorgente FromLegacy(LegacyNsLaeqTRPerSorgente ly)
        {
            return new NsLaeqTRPerSorgente()
            {
                Date = ly.Date.ToDictionary(pair => pair.Key, pair => NsLaeqTRPerSorgenteGiorno.FromLegacy(pair.Value))
            };
        }
    }
}
