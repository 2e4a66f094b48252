namespace MiriLia.NsUtility;

public static class KeyValuePairExtensions
{
    /// <summary>The index of the first pair whose key is chiave, -1 when none (e.g. the percentile of a labelled list).</summary>
    public static int IndexOf<TValue>(this List<KeyValuePair<double, TValue>> coppie, double chiave) =>
        coppie.FindIndex(c => c.Key == chiave);
}
