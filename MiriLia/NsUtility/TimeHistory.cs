namespace MiriLia.NsUtility
{
    /// <summary>
    /// A series of spectra (or single values): one row of Values per timestamp, one column per band.
    /// </summary>
    public class TimeHistory
    {
        public TimeHistory()
        {
        }

        /// <summary>A series of n empty slots.</summary>
        public TimeHistory(int n)
        {
            Timestamps = new DateTime[n];
            Values = new double[n][];
        }

        public string Name { get; set; }
        public DateTime[] Timestamps { get; set; } = [];
        /// <summary>Number of samples at the end that the plots leave out (an interval not complete).</summary>
        public int EndOffset { get; set; }
        /// <summary>Indexes of the samples that follow a gap in the recording.</summary>
        public List<int> HolesIndex { get; set; } = new List<int>();
        public double[][] Values { get; set; } = [];
        /// <summary>Sampling period of the series.</summary>
        public double Period { get; set; }
        /// <summary>Peak value used when the series was filtered (0 when not filtered).</summary>
        public double ValoreSpicco { get; set; }
        public int Count => Timestamps.Length;

        /// <summary>The last record whose value in the given column equals value, or -1.</summary>
        public int LastIndexOf(double value, int column) =>
            Array.FindLastIndex(Values, v => v != null && column < v.Length && v[column] == value);

        /// <summary>The samples that fall in the interval (see IntervalloDateTime.PointIn).</summary>
        public TimeHistory Filtra(IntervalloDateTime intervallo, bool inclusoInizio = false) =>
            Seleziona(t => intervallo.PointIn(t, inclusoInizio));

        /// <summary>One filtered series per interval.</summary>
        public List<TimeHistory> Filtra2(List<IntervalloDateTime> intervalli, bool inclusoInizio) =>
            intervalli.Select(i => Filtra(i, inclusoInizio)).ToList();

        /// <summary>One single-value series per interval, holding only the given band.</summary>
        public List<TimeHistory> FiltraBanda(List<IntervalloDateTime> intervalli, int banda) =>
            intervalli.Select(i => Filtra(i)).Select(th => new TimeHistory
            {
                Name = th.Name,
                Period = th.Period,
                Timestamps = th.Timestamps,
                Values = th.Values.Select(v => new[] { v[banda] }).ToArray()
            }).ToList();

        /// <summary>The samples that fall in none of the masks.</summary>
        public TimeHistory Maschera(List<IntervalloDateTime> maschere) =>
            Seleziona(t => !IntervalloDateTime.PointIn(maschere, t, false));

        /// <summary>Lowest and highest first-channel value with their instants (the first one on ties).</summary>
        public (double Lmin, double Lmax, DateTime Tlmin, DateTime Tlmax) GetMinMaxValues()
        {
            var ret = (Lmin: double.MaxValue, Lmax: double.MinValue, Tlmin: DateTime.MinValue, Tlmax: DateTime.MinValue);
            for (int i = 0; i < Count; i++)
            {
                if (Values[i][0] < ret.Lmin)
                    ret = (Values[i][0], ret.Lmax, Timestamps[i], ret.Tlmax);
                if (Values[i][0] > ret.Lmax)
                    ret = (ret.Lmin, Values[i][0], ret.Tlmin, Timestamps[i]);
            }
            return ret;
        }

        /// <summary>The first-channel values of all the series, in ascending order.</summary>
        public static double[] SortTimeHistories2(List<TimeHistory> serie)
        {
            var values = serie.SelectMany(th => th.Values.Select(v => v[0])).ToArray();
            Array.Sort(values);
            return values;
        }

        private TimeHistory Seleziona(Func<DateTime, bool> tieni)
        {
            var indici = Enumerable.Range(0, Count).Where(i => tieni(Timestamps[i])).ToArray();
            return new TimeHistory
            {
                Name = Name,
                Period = Period,
                ValoreSpicco = ValoreSpicco,
                Timestamps = indici.Select(i => Timestamps[i]).ToArray(),
                Values = indici.Select(i => Values[i]).ToArray()
            };
        }
    }
}
