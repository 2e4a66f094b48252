namespace MiriLia.NsUtility
{
    public static class FunzioniMatematiche
    {
        /// <summary>
        /// Energy mean of levels in dB: 10·lg((1/n)·Σ10^(L/10)).
        /// </summary>
        public static double MediadB(IEnumerable<double> valori)
        {
            var livelli = valori.ToArray();
            return 10 * Math.Log10(livelli.Sum(l => Math.Pow(10, l / 10)) / livelli.Length);
        }
    }
}
