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

        /// <summary>A copy of the series (its time stamps, holes and values copied).</summary>
        public TimeHistory(TimeHistory src)
        {
            Name = src.Name;
            Timestamps = src.Timestamps.ToArray();
            EndOffset = src.EndOffset;
            HolesIndex = src.HolesIndex.ToList();
            Values = src.Values.Select(v => v?.ToArray()).ToArray();
            Period = src.Period;
            ValoreSpicco = src.ValoreSpicco;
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
        /// <summary>True when each record holds one value (a level, not a spectrum).</summary>
        public bool IsSingleValueSignal => Rank == 1;

        /// <summary>The number of columns of the records.</summary>
        public int Rank => Values.FirstOrDefault(v => v != null)?.Length ?? 0;

        /// <summary>The values of the first column, one per record.</summary>
        public IEnumerable<double> FirstValues => Values.Select(v => v[0]);

        /// <summary>The series of the given column alone.</summary>
        public TimeHistory GetSingleValueTimehistory(int column) => new()
        {
            Name = Name,
            Period = Period,
            Timestamps = Timestamps,
            Values = Values.Select(v => new[] { v[column] }).ToArray()
        };

        /// <summary>The values of the given column, one per record.</summary>
        public double[] GetValuesAt(int column) => Values.Select(v => v[column]).ToArray();

        /// <summary>A copy of the series with every value of the records outside the interval (Start..End, both included) set to 0.</summary>
        public TimeHistory ZeroOutside(IntervalloDateTime intervallo) => new()
        {
            Name = Name,
            Period = Period,
            ValoreSpicco = ValoreSpicco,
            Timestamps = Timestamps,
            Values = Values.Select((v, i) => Timestamps[i] >= intervallo.Start && Timestamps[i] <= intervallo.End ? v : new double[v.Length]).ToArray()
        };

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

        /// <summary>
        /// A spectral series read from a CSV (or text) file: the first row holds the band centre
        /// frequencies, each other row the levels per band; the rows are start, start + period ms,
        /// and so on. Cells are separated by ';' (decimal comma allowed) or ','; a first column
        /// whose header is not a frequency (e.g. a time label) is skipped.
        /// </summary>
        public static (TimeHistory, double[]) FromCsvWithBands(string path, DateTime start, double period)
        {
            var righe = File.ReadAllLines(path).Where(r => !string.IsNullOrWhiteSpace(r)).ToList();
            if (righe.Count == 0)
                return (new TimeHistory { Period = period }, []);
            char separatore = righe[0].Contains(';') ? ';' : ',';
            double? Numero(string cella) =>
                double.TryParse(separatore == ';' ? cella.Trim().Replace(',', '.') : cella.Trim(),
                    System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : null;
            var intestazione = righe[0].Split(separatore);
            int primaColonna = Numero(intestazione[0]) == null ? 1 : 0;
            var bande = intestazione.Skip(primaColonna).Select(c => Numero(c) ?? double.NaN).ToArray();
            var valori = righe.Skip(1)
                .Select(r => r.Split(separatore).Skip(primaColonna).Select(c => Numero(c) ?? double.NaN).ToArray())
                .ToArray();
            var th = new TimeHistory
            {
                Name = Path.GetFileNameWithoutExtension(path),
                Period = period,
                Timestamps = Enumerable.Range(0, valori.Length).Select(i => start.AddMilliseconds(i * period)).ToArray(),
                Values = valori
            };
            return (th, bande);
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

        /// <summary>
        /// Puts each time stamp on the period grid that starts at the first one (the nearest whole number of
        /// periods), counted from DateTime.MinValue: the reverberation plot reads a decay's times so.
        /// </summary>
        public void NormalizeTimeStamps()
        {
            if (Count == 0 || Period <= 0)
                return;
            var inizio = Timestamps[0];
            Timestamps = Timestamps.Select(t => DateTime.MinValue.AddMilliseconds(Math.Round((t - inizio).TotalMilliseconds / Period) * Period)).ToArray();
        }

        /// <summary>
        /// Octave values spread on third-octave bands: each third takes the value of the octave it lies in
        /// (the thirds 2^(±1/3) around the octave's centre); thirds outside the octaves given are NaN.
        /// </summary>
        public static double[] ToOctaveThird(double[] valori, double[] ottave, double[] terzi) =>
            terzi.Select(t =>
            {
                int i = Array.FindIndex(ottave, o => Math.Abs(Math.Log2(t / o)) < 0.5);
                return i >= 0 && i < valori.Length ? valori[i] : double.NaN;
            }).ToArray();

        /// <summary>Each record's octave values spread on third-octave bands (see the static ToOctaveThird).</summary>
        public double[][] ToOctaveThird(double[] ottave, double[] terzi) => Values.Select(v => ToOctaveThird(v, ottave, terzi)).ToArray();

        public DateTime FirstTimstamp() => Timestamps[0];

        /// <summary>The span of the whole series, from its first to its last record.</summary>
        public IntervalloDateTime InteroIntervallo => new IntervalloDateTime(Timestamps[0], Timestamps[^1]);

        public DateTime LastTimestamp() => Timestamps[^1];

        /// <summary>
        /// The record at the instant, or -1. With precedente, when no record is at the instant, the
        /// last record before it (-1 when the instant comes before the first).
        /// </summary>
        public int IndexOf(DateTime istante, bool precedente)
        {
            int idx = Array.BinarySearch(Timestamps, istante);
            if (idx < 0)
            {
                idx = precedente ? ~idx - 1 : -1;
            }
            return idx;
        }

        public void Clear()
        {
            Timestamps = [];
            Values = [];
            HolesIndex = new List<int>();
        }

        /// <summary>
        /// The series with its gaps closed: the records after each gap are moved back so that they
        /// follow the record before the gap by the step of the record before that; a copy of the
        /// values when copiaValori, the same value arrays otherwise.
        /// </summary>
        public TimeHistory TimeHistoryConnected(bool copiaValori = true)
        {
            var timestamps = (DateTime[])Timestamps.Clone();
            var spostamento = TimeSpan.Zero;
            for (int i = 1; i < timestamps.Length; i++)
            {
                if (HolesIndex.Contains(i) && i > 1)
                {
                    spostamento += (Timestamps[i] - Timestamps[i - 1]) - (Timestamps[i - 1] - Timestamps[i - 2]);
                }
                timestamps[i] = Timestamps[i] - spostamento;
            }
            return new TimeHistory
            {
                Name = Name,
                Period = Period,
                ValoreSpicco = ValoreSpicco,
                EndOffset = EndOffset,
                Timestamps = timestamps,
                Values = copiaValori ? Values.Select(v => (double[])v?.Clone()).ToArray() : Values
            };
        }

        /// <summary>Id of the measurement document the series was read from (null when not read from one).</summary>
        public string Id { get; set; }

        /// <summary>
        /// The series of band column of src (one value per record; a record of a single value gives
        /// that value), with its time stamps, holes and period.
        /// </summary>
        public TimeHistory(TimeHistory src, int column)
        {
            Name = src.Name;
            Timestamps = src.Timestamps.ToArray();
            EndOffset = src.EndOffset;
            HolesIndex = src.HolesIndex.ToList();
            Values = src.Values.Select(v => v == null ? null : new[] { v.Length == 1 ? v[0] : v[column] }).ToArray();
            Period = src.Period;
            ValoreSpicco = src.ValoreSpicco;
        }

        /// <summary>
        /// The spectra as colour-map intensities: for each group of numeroBande values of the records, one
        /// band × record matrix with the highest band in row 0; range takes the lowest and highest value.
        /// </summary>
        public List<double[,]> RuotaIntensità(int numeroBande, Intervallo<double> range)
        {
            var matrici = new List<double[,]>();
            var gruppi = Count == 0 || numeroBande <= 0 ? 0 : Values[0].Length / numeroBande;
            for (int g = 0; g < gruppi; g++)
            {
                var matrice = new double[numeroBande, Count];
                for (int t = 0; t < Count; t++)
                    for (int b = 0; b < numeroBande; b++)
                        matrice[numeroBande - 1 - b, t] = Values[t][g * numeroBande + b];
                matrici.Add(matrice);
            }
            var valori = matrici.SelectMany(m => m.Cast<double>()).ToList();
            if (valori.Count > 0)
            {
                range.Start = valori.Min();
                range.End = valori.Max();
            }
            return matrici;
        }
    }
}
