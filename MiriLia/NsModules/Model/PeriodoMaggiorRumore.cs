using MiriLia.NsUtility;

namespace MiriLia.NsModules.Model;

/// <summary>The most disturbing period of a time slot on one day: the window with the highest Leq.</summary>
public class PeriodoMaggiorRumore
{
    public DateTime Giorno { get; set; }
    public string Fascia { get; set; }
    public IntervalloDateTime Intervallo { get; set; }
    public double Leq { get; set; }

    /// <summary>
    /// Per time slot and day the slot opens on inside the series, the window of the given length
    /// (the whole part when shorter) whose samples have the highest Leq = 10·lg(mean 10^(L/10)), L the
    /// sample's broadband level (a spectrum's bands summed as energy).
    /// Samples are stamped at the end of their period; windows end on a sample.
    /// </summary>
    public static List<PeriodoMaggiorRumore> Calcola(TimeHistory serie, TimeSpan durata, List<FasciaOraria> fasce)
    {
        var ret = new List<PeriodoMaggiorRumore>();
        if (serie.Count == 0)
            return ret;
        var inizio = serie.Timestamps[0] - TimeSpan.FromMilliseconds(serie.Period);
        var tutta = new IntervalloDateTime(inizio, serie.Timestamps[^1]);
        foreach (var fascia in fasce)
            foreach (var parte in fascia.Maschera(tutta))
            {
                var finestra = parte.Intervallo.Durata < durata ? parte.Intervallo.Durata : durata;
                var migliore = Enumerable.Range(0, serie.Count)
                    .Select(i => serie.Timestamps[i])
                    .Where(t => t - finestra >= parte.Intervallo.Start && t <= parte.Intervallo.End)
                    .Select(t => (Fine: t, Leq: LeqIntervallo(serie, new IntervalloDateTime(t - finestra, t))))
                    .OrderByDescending(w => w.Leq).ThenBy(w => w.Fine)
                    .FirstOrDefault();
                if (migliore.Fine != default)
                    ret.Add(new PeriodoMaggiorRumore
                    {
                        Giorno = (parte.Intervallo.Start - fascia.Start.TimeOfDay).Date,
                        Fascia = fascia.Name,
                        Intervallo = new IntervalloDateTime(migliore.Fine - finestra, migliore.Fine),
                        Leq = migliore.Leq
                    });
            }
        return ret;
    }

    private static double LeqIntervallo(TimeHistory serie, IntervalloDateTime intervallo) =>
        10 * Math.Log10(serie.Filtra(intervallo).Values.Average(v => v.Sum(b => Math.Pow(10, b / 10))));
}
