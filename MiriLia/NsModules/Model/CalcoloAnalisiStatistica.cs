using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Model
{
    /// <summary>
    /// The statistical analyses that the statistics settings run through Analisi.AnalisiStatistiche,
    /// each as the AnalisiStatistica a document keeps and the results panel opens.
    /// </summary>
    public static class CalcoloAnalisiStatistica
    {
        /// <summary>Distribution, cumulative probability and percentiles of the levels of source s.</summary>
        public static AnalisiStatistica Livelli(string nome, StatisticParameters pars, Sorgente s, string documentId)
        {
            var dp = Identificato(Analisi.AnalisiStatistiche.DistribuzioneProbabilità(pars, s, documentId));
            var pc = Identificato(Analisi.AnalisiStatistiche.ProbabilitàCumulativa(dp, s, documentId));
            var p = Identificato(Analisi.AnalisiStatistiche.CalcoloPercentili(pars, pc, s, documentId));
            var analisi = Nuova(nome, pars, documentId);
            analisi.Distribuzioni = [dp];
            analisi.ProbabilitàCumulative = [pc];
            analisi.CalcoloPercentilii = [p];
            return analisi;
        }

        /// <summary>Distribution of the levels of source s in each time slot of pars.TimeRange (a class × slot heat map).</summary>
        public static AnalisiStatistica ProfiloTemporale(string nome, StatisticParameters pars, Sorgente s, string misuraName, string documentId)
        {
            // The engine reads its slots from the first sample on: it gets the samples of the source only.
            var parti = pars.TimeHistories[0].Filtra2(s.Intervalli, false);
            pars.TimeHistories = [new TimeHistory { Name = pars.TimeHistories[0].Name, Period = pars.TimeHistories[0].Period,
                Timestamps = [.. parti.SelectMany(p => p.Timestamps)], Values = [.. parti.SelectMany(p => p.Values)] }];
            var analisi = Nuova(nome, pars, documentId);
            analisi.DistribuzioniTemporali = [Identificato(Analisi.AnalisiStatistiche.DistribuzioneProbabilitàTemporale(pars, s, misuraName, documentId))];
            return analisi;
        }

        /// <summary>The percentiles of pars of each band of the spectral series th over source s (one row of values per band).</summary>
        public static AnalisiStatistica Spettrale(string nome, StatisticParameters pars, Sorgente s, string documentId, OctaveMeasureDoc omd, TimeHistory th)
        {
            pars.Bande = omd.bands;
            var analisi = Nuova(nome, pars, documentId);
            analisi.SpectralStatistics = new AnalisiStatisticaResult(pars.Percentili.Count, documentId)
            {
                Id = Guid.NewGuid().ToString(),
                Name = nome,
                Type = StatisticType.DESCRITTIVA_SPETTRALE,
                Parameters = pars,
                Sorgente = s,
                Bande = omd.bands,
                SpectralEntries = omd.bands.Select(b => Analisi.AnalisiStatistiche.CalcolaPercentiliPerBanda(pars, omd, th, s, b, documentId, UnitàDiMisura.dB)).ToArray()
            };
            return analisi;
        }

        /// <summary>The percentiles of pars of each band in each time slot of pars.TimeRange of the stored spectral measure omd.</summary>
        public static AnalisiStatistica SpettraleNelTempo(string nome, StatisticParameters pars, Sorgente s, string documentId, OctaveMeasureDoc omd)
        {
            pars.Bande = omd.bands;
            var analisi = Nuova(nome, pars, documentId);
            analisi.SpectralStatistics = Analisi.AnalisiStatistiche.SpectralStatisticPerPeriod(pars, s, nome, documentId, omd, UnitàDiMisura.dB);
            return analisi;
        }

        private static AnalisiStatistica Nuova(string nome, StatisticParameters pars, string documentId) =>
            new() { Name = nome, DocumentId = documentId, Parameters = pars };

        /// <summary>The results panel tells the results apart by their id.</summary>
        private static AnalisiStatisticaResult Identificato(AnalisiStatisticaResult risultato)
        {
            if (risultato != null)
                risultato.Id ??= Guid.NewGuid().ToString();
            return risultato;
        }
    }
}
