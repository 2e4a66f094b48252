using MiriLia.NsUtility;

namespace MiriLia.NsModules;

/// <summary>
/// Energy sums of the engines. It sits in MiriLia.NsModules, where the callers (namespace
/// MiriLia.NsModules) find it before the namespace MiriLia.NsAnalysisBase; so no namespace
/// MiriLia.NsModules.NsAnalysisBase may be declared (006's usings of it name MiriLia.NsAnalysisBase.Sessions…).
/// </summary>
public static class NsAnalysisBase
{
    /// <summary>
    /// Adds to energia the sum of 10^(L/10) of the samples outside the masks: one sum per band when
    /// bands are given, otherwise of the first channel.
    /// </summary>
    public static List<double> SommaLogaritmica(TimeHistory th, List<double> energia, List<double> bands, List<IntervalloDateTime> maschere)
    {
        int canali = bands?.Count ?? 1;
        var ret = Enumerable.Range(0, canali).Select(c => c < energia.Count ? energia[c] : 0).ToList();
        for (int i = 0; i < th.Count; i++)
        {
            if (IntervalloDateTime.PointIn(maschere, th.Timestamps[i], false))
                continue;
            for (int c = 0; c < canali; c++)
                ret[c] += Math.Pow(10, th.Values[i][c] / 10);
        }
        return ret;
    }
}
