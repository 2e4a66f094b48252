using MiriLia.NsUtility;

namespace MiriLia.NsModules.Db;

public enum SpettriMediEnum
{
    SpettroMinimoPerFrequenza,
    SpettroMassimoPerFrequenza,
    SpettroMedioLogaritmico,
    SpettroMedioAritmetico,
}

public static partial class SpettriMedi
{
    /// <summary>
    /// Per band, the lowest and the highest value of the unmasked spectra, each with its instant
    /// and the number of spectra read, and their energy (10·lg mean 10^(L/10)) and arithmetic means
    /// (stamped at the last spectrum).
    /// </summary>
    public static Dictionary<SpettriMediEnum, List<(DateTime Timestamp, double Value, int durata)>> GetSpettri(
        List<double> bands, DateTime[] timestamps, double[][] values, UnitàDiMisura um, List<IntervalloDateTime> maschere)
    {
        var min = new List<(DateTime, double, int)>();
        var max = new List<(DateTime, double, int)>();
        var indici = Enumerable.Range(0, timestamps.Length).Where(i => !IntervalloDateTime.PointIn(maschere, timestamps[i], false)).ToList();
        for (int b = 0; b < bands.Count; b++)
        {
            var iMin = indici.MinBy(i => values[i][b]);
            var iMax = indici.MaxBy(i => values[i][b]);
            min.Add((timestamps[iMin], values[iMin][b], indici.Count));
            max.Add((timestamps[iMax], values[iMax][b], indici.Count));
        }
        return new()
        {
            { SpettriMediEnum.SpettroMinimoPerFrequenza, min },
            { SpettriMediEnum.SpettroMassimoPerFrequenza, max },
            { SpettriMediEnum.SpettroMedioLogaritmico, bands.Select((_, b) => (timestamps[indici[^1]], 10 * Math.Log10(indici.Average(i => Math.Pow(10, values[i][b] / 10))), indici.Count)).ToList() },
            { SpettriMediEnum.SpettroMedioAritmetico, bands.Select((_, b) => (timestamps[indici[^1]], indici.Average(i => values[i][b]), indici.Count)).ToList() },
        };
    }
}
