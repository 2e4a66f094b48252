namespace MiriLia.NsUtility
{
    /// <summary>
    /// An event of a source (one of its intervals) with the level measured in it: a row of the
    /// events table, summed by NsLaeqTR.CalcolaLAeqTr into the LAeq,TR of its day and time slot.
    /// </summary>
    public class IntervalloSorgente
    {
        /// <summary>The interval with the samples of the series (first column) that fall in it (Start &lt; t &lt;= End).</summary>
        public IntervalloSorgente(IntervalloDateTime intervallo, TimeHistory misura)
        {
            Internal = intervallo;
            var livelli = Enumerable.Range(0, misura.Count).Where(i => intervallo.PointIn(misura.Timestamps[i]))
                .Select(i => misura.Values[i][0]).ToList();
            NumCampioni = livelli.Count;
            Leq = NumCampioni == 0 ? 0 : 10 * Math.Log10(livelli.Average(l => Math.Pow(10, 0.1 * l)));
        }

        /// <summary>The interval alone, with no samples measured in it.</summary>
        public IntervalloSorgente(IntervalloDateTime intervallo) => Internal = intervallo;

        public IntervalloDateTime Internal { get; }
        public DateTime Start => Internal.Start;
        /// <summary>Energy mean of the samples: 10·lg(Σ10^(Lᵢ/10) / N).</summary>
        public double Leq { get; }
        public int NumCampioni { get; }
        /// <summary>Sound exposure level: the Leq brought to 1 s, Leq + 10·lg(T / 1 s).</summary>
        public double Sel => Leq + 10 * Math.Log10(Internal.Durata.TotalSeconds);
    }
}
