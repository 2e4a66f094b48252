/*
 * Computes an energy-weighted level for one source over a general interval. Each time band is
 * clipped to that interval, the analysis fills levels on a per-band copy of the source, and the
 * band's L is added to a sum weighted by the band's length as a share of 24 hours. Levels are then
 * filled again on the whole-interval copy, and the result's L is replaced by the rounded logarithm
 * of that sum.
 */
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;
using MiriLia.NsModules.Extensions;
using MiriLia.NsAnalysisBase;
using System;
using System.Collections.Generic;

namespace MiriLia.NsModules
{
    public class NsLden : ILden
    {
        public LdenResult Lden(IEnumerable<FasciaOraria> fasce, TimeHistory misura, IntervalloDateTime intervalloGenerale, string parameterName, Sorgente s, IAnalysisSources analisiSorgenti, UnitàDiMisura um, List<IntervalloDateTime> maschere)
        {
            double somma = 0;
            LdenResult ldenResult = new LdenResult
            {
                Sorgente = s
            };

            try
            {
                bool isRaggruppata = false;

                // s1 keeps only the source intervals inside intervalloGenerale, and each band
                // works on its own copy so that per-band levels never reach s1.
                Sorgente s1 = new(s)
                {
                    Intervalli = s.FiltraIntervalli(intervalloGenerale)
                };

                TimeSpan durataStrumentoSpento = IntervalloDateTime.DurataMaschere(maschere, intervalloGenerale);
                TimeHistory misuraFiltrata = misura.Filtra(intervalloGenerale);
                foreach (FasciaOraria fascia in fasce)
                {
                    List<FasciaOraria> fasceOrarie = [fascia];
                    Sorgente s2 = new(s1);
                    List<IntervalliPerFasciaEGiorno> filtrata = fascia.Maschera(intervalloGenerale);
                    // A band with no overlap adds nothing to the sum and gets no entry in Levels.
                    if (filtrata.Count == 0)
                    {
                        continue;
                    }

                    analisiSorgenti.SetLivelli(new SetLivelliParameters(
                        s2,
                        parameterName,
                        parameterName,
                        misura.Period,
                        um,
                        maschere,
                        null,
                        fasceOrarie,
                        false,
                        filtrata[0].Intervallo.Durata,
                        misuraFiltrata
                        ));

                    LevelsForFascia levelsForFascia = new () { Fascia = fascia };
                    // The duration is the total of all clipped intervals, in ticks.
                    levelsForFascia.InitFromSourceLevels(s2, parameterName, filtrata.Sum(f => f.Intervallo.Durata.Ticks), isRaggruppata);
                    // Bands whose Leq is zero add nothing to the sum.
                    if (levelsForFascia.Leq != 0)
                    {
                        // The weight is the band's length in hours divided by 24; for example, a
                        // 12-hour band with L 60 adds 0.5 × 10^6 = 500000.
                        double moltiplicatore = ((double)System.TimeSpan.FromTicks(((TimeSlot)fascia).Durata).TotalHours) / 24;
                        somma += moltiplicatore * Math.Pow(10.0,((double)levelsForFascia.L) / 10.0);
                    }

                    ldenResult.Levels.Add(levelsForFascia);
                }

                if (somma == 0)
                {
                    // A zero sum would give log10(0), which is negative infinity, so it becomes 1
                    // and yields L = 0.
                    somma = 1;
                }

                analisiSorgenti.SetLivelli(new SetLivelliParameters(
                        s1,
                        parameterName,
                        parameterName,
                        misura.Period,
                        um,
                        maschere,
                        null,
                        null,
                        false,
                        intervalloGenerale.Durata,
                        misuraFiltrata
                        ));

                // Time covered by the masks, when the instrument is off, is subtracted from the
                // duration.
                ldenResult.Lden.InitFromSourceLevels(s1, parameterName, intervalloGenerale.Durata.Ticks - durataStrumentoSpento.Ticks, isRaggruppata);
                // With only the band above, 10 × log10(500000) ≈ 56.99, which rounds to 57.
                ldenResult.Lden.L = Math.Round(10.0 * Math.Log10(somma));
            }
            catch
            {
                throw;
            }

            return ldenResult;
        }
    }
}
