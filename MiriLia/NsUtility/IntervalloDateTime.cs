namespace MiriLia.NsUtility
{
    public class IntervalloDateTime
    {
        public IntervalloDateTime()
        {
        }

        public IntervalloDateTime(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        /// <summary>A copy of the interval (its noise windows shared).</summary>
        public IntervalloDateTime(IntervalloDateTime src) : this(src.Start, src.End)
        {
            Id = src.Id;
            Max = src.Max;
            MaxTimestamp = src.MaxTimestamp;
            Rumore = src.Rumore;
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public TimeSpan Durata => End - Start;

        public string Id { get; set; }
        /// <summary>Highest level found in the interval and its instant.</summary>
        public double Max { get; set; }
        public DateTime MaxTimestamp { get; set; }
        /// <summary>Background-noise windows around the interval.</summary>
        public IntervalloDateTime[] Rumore { get; set; }
        public bool Collapsed => Start == End;

        /// <summary>The interval as it is shown: its start and end.</summary>
        public override string ToString() => $"{Start} - {End}";

        /// <summary>
        /// Samples are stamped at the end of their period, so an instant belongs to the interval when
        /// Start &lt; instant &lt;= End (Start &lt;= instant when inclusoInizio).
        /// </summary>
        public bool PointIn(DateTime istante, bool inclusoInizio = false) =>
            (inclusoInizio ? Start <= istante : Start < istante) && istante <= End;

        /// <summary>True when the instant lies in at least one of the intervals (none: false).</summary>
        public static bool PointIn(List<IntervalloDateTime> intervalli, DateTime istante, bool inclusoInizio) =>
            intervalli?.Any(i => i.PointIn(istante, inclusoInizio)) == true;

        /// <summary>Total time of the masks that falls inside the interval.</summary>
        public static TimeSpan DurataMaschere(List<IntervalloDateTime> maschere, IntervalloDateTime intervallo)
        {
            var durata = TimeSpan.Zero;
            foreach (var m in maschere ?? [])
            {
                var start = m.Start > intervallo.Start ? m.Start : intervallo.Start;
                var end = m.End < intervallo.End ? m.End : intervallo.End;
                if (end > start)
                    durata += end - start;
            }
            return durata;
        }

        /// <summary>The two background windows of the given length just before start and just after end.</summary>
        public static IntervalloDateTime[] AddRumore(DateTime start, DateTime end, string idIntervallo, TimeSpan durata) =>
        [
            new IntervalloDateTime(start - durata, start) { Id = idIntervallo },
            new IntervalloDateTime(end, end + durata) { Id = idIntervallo }
        ];

        /// <summary>
        /// The union of the two lists, overlapping or touching intervals joined into one (keeping the
        /// highest maximum); with intersezione, only the time covered by both lists.
        /// </summary>
        public static IEnumerable<IntervalloDateTime> MergeIntervalli(List<IntervalloDateTime> a, List<IntervalloDateTime> b, bool intersezione)
        {
            if (intersezione)
                return a.SelectMany(x => b.Where(y => x.Start < y.End && y.Start < x.End)
                    .Select(y => new IntervalloDateTime(x.Start > y.Start ? x.Start : y.Start, x.End < y.End ? x.End : y.End) { Id = x.Id }));
            var ret = new List<IntervalloDateTime>();
            foreach (var i in a.Concat(b).OrderBy(i => i.Start))
            {
                if (ret.Count > 0 && i.Start <= ret[^1].End)
                {
                    if (i.End > ret[^1].End)
                        ret[^1].End = i.End;
                    if (i.Max > ret[^1].Max)
                        (ret[^1].Max, ret[^1].MaxTimestamp) = (i.Max, i.MaxTimestamp);
                }
                else
                    ret.Add(new IntervalloDateTime(i.Start, i.End) { Id = i.Id, Max = i.Max, MaxTimestamp = i.MaxTimestamp, Rumore = i.Rumore });
            }
            return ret;
        }

        /// <summary>The interval cut so that it starts no earlier than the first time stamp of the measurement.</summary>
        public IntervalloDateTime Normalize(DateTime primoIstante) =>
            new IntervalloDateTime(this) { Start = Start < primoIstante ? primoIstante : Start, End = End < primoIstante ? primoIstante : End };

        /// <summary>Orders intervals by start.</summary>
        public static Comparison<IntervalloDateTime> Comparison { get; } = (x, y) => x.Start.CompareTo(y.Start);
    }
}
