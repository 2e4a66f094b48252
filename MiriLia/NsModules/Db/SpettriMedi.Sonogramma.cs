using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Db;

/// <summary>What the peak filter of a sonogram needs: its bands, its series and the prominence in dB.</summary>
public class FiltriSonogrammaParam
{
    public List<double> Bands { get; set; }
    public TimeHistory Serie { get; set; }
    public int ValoreSpicco { get; set; }
}

/// <summary>What the moving-minimum sonogram needs: window length, series, its metadata and the source intervals.</summary>
public class SpettroDeiMinimiParam
{
    public TimeSpan Durata { get; set; }
    public TimeHistory Serie { get; set; }
    public OctaveMeasureDoc Omc { get; set; }
    public List<IntervalloDateTime> Intervalli { get; set; }
    /// <summary>True: one minimum spectrum per sample (sliding window); false: one per consecutive window.</summary>
    public bool UseAllTimeStamps { get; set; }
    public UnitàDiMisura UnitàDiMisura { get; set; }
}

public static partial class SpettriMedi
{
    /// <summary>
    /// Keeps, per sample, only the bands that exceed both adjacent bands by at least ValoreSpicco dB
    /// (the other values, and the first and last band, become 0). The result carries ValoreSpicco.
    /// </summary>
    public static TimeHistory FiltraSonogramma(FiltriSonogrammaParam par)
    {
        int n = par.Bands.Count;
        return new TimeHistory
        {
            Name = par.Serie.Name,
            Period = par.Serie.Period,
            ValoreSpicco = par.ValoreSpicco,
            Timestamps = par.Serie.Timestamps.ToArray(),
            Values = par.Serie.Values.Select(v => Enumerable.Range(0, n).Select(b =>
                b > 0 && b < n - 1 && v[b] - v[b - 1] >= par.ValoreSpicco && v[b] - v[b + 1] >= par.ValoreSpicco ? v[b] : 0d).ToArray()).ToArray()
        };
    }

    /// <summary>
    /// Per band, the lowest level of the unmasked samples of each source interval over a window of
    /// Durata that ends at the sample (samples are stamped at the end of their period). With
    /// UseAllTimeStamps the window slides to every sample (whole windows inside the interval); otherwise
    /// the interval is cut into consecutive windows from its start, the last one cut at the interval's
    /// end. Each spectrum is stamped at its window's end.
    /// </summary>
    public static TimeHistory CalcolaSonogrammaDeiMinimi(SpettroDeiMinimiParam par, List<IntervalloDateTime> maschere)
    {
        var serie = par.Serie;
        var timestamps = new List<DateTime>();
        var values = new List<double[]>();
        foreach (var intervallo in par.Intervalli.OrderBy(i => i.Start))
        {
            var indici = Enumerable.Range(0, serie.Count)
                .Where(i => intervallo.PointIn(serie.Timestamps[i]) && !IntervalloDateTime.PointIn(maschere, serie.Timestamps[i], false))
                .ToList();
            var fini = par.UseAllTimeStamps
                ? indici.Select(i => serie.Timestamps[i]).Where(t => t - par.Durata >= intervallo.Start)
                : Enumerable.Range(1, (int)Math.Ceiling((double)intervallo.Durata.Ticks / par.Durata.Ticks)).Select(k => intervallo.Start + par.Durata * k);
            foreach (var fine in fini)
            {
                var finestra = indici.Where(i => serie.Timestamps[i] > fine - par.Durata && serie.Timestamps[i] <= fine).ToList();
                if (finestra.Count == 0)
                    continue;
                timestamps.Add(fine < intervallo.End ? fine : intervallo.End);
                values.Add(Enumerable.Range(0, serie.Values[finestra[0]].Length).Select(b => finestra.Min(i => serie.Values[i][b])).ToArray());
            }
        }
        return new TimeHistory
        {
            Name = TimeSerie.NAME_SERIE_MINIMALSPECTRE,
            Period = par.UseAllTimeStamps ? serie.Period : par.Durata.TotalMilliseconds,
            Timestamps = timestamps.ToArray(),
            Values = values.ToArray()
        };
    }
}

public static partial class SpettriMedi
{
    /// <summary>
    /// The global levels of a spectrum, one per weighting asked for (true in globali), in that
    /// order: the bands' levels, with the spectrum's own weighting taken off and the asked one put
    /// on, summed as energy, 10·lg Σ 10^((Lᵢ − Pₛ(fᵢ) + P(fᵢ))/10) ("U": the user's curve). With
    /// energetica false the levels are added as they are (quantities that are not levels). The
    /// unit and the scale are the chart's: the sum does not depend on them.
    /// </summary>
    public static GlobaliPonderati CalcolaGlobali(List<double> spettro, List<double> bands, Dictionary<string, Ponderazione> ponderazioni,
        Dictionary<string, bool> globali, Dictionary<double, double> ponderazioneUtente, string ponderazioneSpettro,
        UnitàDiMisura um, ScalaGrafica scala, bool energetica)
    {
        var ret = new GlobaliPonderati();
        var curvaSpettro = ponderazioni.GetValueOrDefault(ponderazioneSpettro ?? "Z")?.Curve ?? [];
        foreach (var nome in globali.Where(g => g.Value).Select(g => g.Key))
        {
            var curva = nome == "U" ? ponderazioneUtente : ponderazioni[nome].Curve;
            var livelli = spettro.Select((l, i) => l - curvaSpettro.GetValueOrDefault(bands[i]) + curva.GetValueOrDefault(bands[i]));
            ret.Valori[nome] = energetica ? 10 * Math.Log10(livelli.Sum(l => Math.Pow(10, l / 10))) : livelli.Sum();
        }
        return ret;
    }
}
