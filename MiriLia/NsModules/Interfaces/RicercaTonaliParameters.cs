/*
 * Bundles the inputs of IAnalysisTonals.RicercaTonali into one object. The constructor stores each
 * argument in a get-only property, so no value can be reassigned once it is built. The lists,
 * dictionary and series are stored as references, so they stay shared with the caller.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Interfaces
{
    public class RicercaTonaliParameters
    {
        /// <summary>
        /// Each argument is stored as given, with no null or range check. The search therefore
        /// receives exactly what the caller passed, including any null series, band list or
        /// lpParameters dictionary.
        /// </summary>
        public RicercaTonaliParameters(TimeHistory spettroDeiMinimiFiltrato, TimeHistory spettroDeiMinimi, List<double> bands, TimeSpan durata,
            double durataSorgente, Normativa normativa, Dictionary<double, LpParameters> lpParameters, Sorgente sorgente, string documentId, bool avanti)
        {
            this.spettroDeiMinimiFiltrato = spettroDeiMinimiFiltrato;
            this.spettroDeiMinimi = spettroDeiMinimi;
            this.bands = bands;
            this.durata = durata;
            this.durataSorgente = durataSorgente;
            this.normativa = normativa;
            this.lpParameters = lpParameters;
            this.sorgente = sorgente;
            this.documentId = documentId;
            this.avanti = avanti;
        }

        public TimeHistory spettroDeiMinimiFiltrato { get; }
        public TimeHistory spettroDeiMinimi { get; }
        public List<double> bands { get; }
        /// <summary>Length of one measurement interval.</summary>
        public TimeSpan durata { get; }
        /// <summary>Duration of the source in seconds.</summary>
        public double durataSorgente { get; }
        public Normativa normativa { get; }
        public Dictionary<double, LpParameters> lpParameters { get; }
        public Sorgente sorgente { get; }
        public string documentId { get; }
        /// <summary>True when each sample opens its interval, false when it closes it.</summary>
        public bool avanti { get; }
    }
}
