using MiriLia.NsUtility;

namespace MiriLia.NsModules.Db;

public static partial class TimeSerie
{
    /// <summary>
    /// The series of a row the results panel derives from the stored measure originale (read by its id, as
    /// the measure named nome): with banda, that band of its spectra over time (a band profile); without, its
    /// running Leq, at each instant the energy mean of the levels from the start (of intervallo, when given: the
    /// running Leq between the cursors) to it.
    /// </summary>
    public static TimeHistory GetTimeHistoryDerivata(MeasureDoc originale, string nome, double? banda, IntervalloDateTime intervallo = null)
    {
        var th = GetTimeHistoryByDocId4(originale.Id ?? originale.metadata.id, originale.parameter ?? nome, originale.period, originale is OctaveMeasureDoc);
        if (intervallo != null)
            th = th.Filtra(intervallo, true);
        if (banda != null)
            return th.GetSingleValueTimehistory(((OctaveMeasureDoc)originale).bands.IndexOf(banda.Value));
        var running = new TimeHistory(th.Count) { Name = th.Name, Period = th.Period };
        double energia = 0;
        for (int i = 0; i < th.Count; i++)
        {
            energia += Math.Pow(10, th.Values[i][0] / 10);
            running.Timestamps[i] = th.Timestamps[i];
            running.Values[i] = [10 * Math.Log10(energia / (i + 1))];
        }
        return running;
    }
}
