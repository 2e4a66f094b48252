/*
 * Computes per-band levels for one source by energy-summing the SEL of its intervals.
 * LaeqTRPerPeriodo walks the intervals once, buckets them by time band and starts a new day when
 * an interval's band-adjusted date passes the current one. AddDay then turns each finished day
 * into per-band results through CalcolaLAeqTr. Instances pair a source and a measurement with
 * those results and convert to and from the legacy form.
 */
using MiriLia.NsModules.Legacy;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriLia.NsModules.Model
{
    public class NsLaeqTR
    {
        public NsSorgente? Sorgente { get; set; }
        public Misura? Misura { get; set; }
        public NsLaeqTRPerSorgente LaeqTRPerSorgente { get; set; } = new();

        /// <summary>
        /// Sums 10^(0.1·Sel) over the events, then returns 10·log10 of the sum minus k: two events
        /// at Sel 80 give 2·10^8, so 83.01 − k. An empty list returns 0, not −k.
        /// </summary>
        public static double CalcolaLAeqTr(double k, List<IntervalloSorgente> eventi)
        {
            var sel = 0d;
            foreach (var evento in eventi)
            {
                sel += Math.Pow(10, 0.1 * evento.Sel);
            }
            if (sel > 0)
            {
                return 10 * Math.Log10(sel) - k;
            }
            return 0;
        }

        /// <summary>
        /// Keys are the Ticks of each day's reference date; a null or empty interval list gives an
        /// empty map.
        /// </summary>
        public static Dictionary<long,NsLaeqTRPerSorgenteGiorno> LaeqTRPerPeriodo(Normativa n, NsSorgente? sorgente)
        {
            Dictionary<long, NsLaeqTRPerSorgenteGiorno> ret = [];
            if (sorgente?.IntervalliConLivelli?.Count > 0)
            {
                // The day the first interval's time band opens on (a night 22-06 counts for the day it
                // starts, as its reference time) opens the first group, so intervals are expected in
                // ascending Start order.
                var date = (sorgente.IntervalliConLivelli[0].Start - (FasciaOraria.GetFasciaOraria(sorgente.IntervalliConLivelli[0].Start, n.FasceOrarie)?.Start.TimeOfDay ?? TimeSpan.Zero)).Date;
                

                Dictionary<string,List<IntervalloSorgente>> intervaliPerGiorno = [];
                foreach (var loop in sorgente.IntervalliConLivelli)
                {
                    var fascia = FasciaOraria.GetFasciaOraria(loop.Start, n.FasceOrarie);
                    // Shifting back by the band's start time moves the small hours onto the
                    // evening the band opened: with a band opening at 22:00, an interval at 02:00
                    // on the 11th gives 04:00 on the 10th. Intervals with no band shift by zero.
                    var checkTime = (loop.Start - (fascia?.Start.TimeOfDay ?? TimeSpan.Zero)).Date;
                    // The date only moves forward, so keys added to ret never repeat.
                    // Earlier-dated intervals stay in the current day, and skipped days get no
                    // entry.
                    if (checkTime >= date.AddDays(1))
                    {
                        AddDay(n, ret, date, intervaliPerGiorno);
                        
                        intervaliPerGiorno.Clear();
                        date = checkTime;
                    }
                    // Intervals outside every band are dropped, though they can still advance the
                    // day above.
                    if (fascia != null)
                    {
                        if (!intervaliPerGiorno.ContainsKey(fascia.Name))
                        {
                            intervaliPerGiorno.Add(fascia.Name, []);
                        }
                        intervaliPerGiorno[fascia.Name].Add(loop);
                    }
                }
                // The last day is added only if at least one of its intervals matched a band.
                if (intervaliPerGiorno?.Count > 0)
                {
                    AddDay(n, ret, date, intervaliPerGiorno);
                }
            }
            return ret;
        }
        public LegacyNsLaeqTR GetReport()
        {
            return new LegacyNsLaeqTR()
            {
                SorgenteName = this.Sorgente?.Name,
                SorgenteId = this.Sorgente?.Id,
                MisuraName = this.Misura?.Name,
                MisuraId = this.Misura?.Id,
                LaeqTRPerSorgente = LaeqTRPerSorgente.GetReport()
            };
        }

        internal static NsLaeqTR FromLegacy(LegacyNsLaeqTR r, List<Misura>? misureDisponibili, IEnumerable<NsSorgente>? sorgentiDisponibili)
        {
            // Each reference resolves to the first available item with the same Id; a null list or
            // no match leaves it null.
            return new NsLaeqTR()
            {
                Misura = misureDisponibili?.FirstOrDefault(m => m.Id == r.MisuraId),
                Sorgente = sorgentiDisponibili?.FirstOrDefault(s => s.Id == r.SorgenteId),
                LaeqTRPerSorgente = NsLaeqTRPerSorgente.FromLegacy(r.LaeqTRPerSorgente)
            };
        }

        private static void AddDay(Normativa n, Dictionary<long,NsLaeqTRPerSorgenteGiorno> ret, DateTime date, Dictionary<string, List<IntervalloSorgente>> valoriPerPeriodo)
        {
            // Every configured band gets an entry, so bands without intervals keep default values.
            // Only bands that received intervals get a count, level and summed sample count.
            var day = new NsLaeqTRPerSorgenteGiorno();
            ret.Add(date.Ticks, day);

            foreach (var fascia in n.FasceOrarie)
            {
                day.FasciaOrariaName.Add(fascia.Name, new NsLaeqTRPerSorgenteGiornoFascia());
            }
            foreach (var periodo in valoriPerPeriodo.Keys)
            {
                var fascia = n.FasceOrarie.FirstOrDefault(f => f.Name == periodo);
                if (fascia != null)
                {
                    day.FasciaOrariaName[fascia.Name].Ripetizioni = valoriPerPeriodo[fascia.Name].Count;
                    day.FasciaOrariaName[fascia.Name].LaeqSEL = NsLaeqTR.CalcolaLAeqTr(fascia.LaeqTrConstant, valoriPerPeriodo[fascia.Name]);
                    day.FasciaOrariaName[fascia.Name].NumCampioni = valoriPerPeriodo[fascia.Name].Sum(vpp => vpp.NumCampioni);
                }
            }
        }
    }
}
