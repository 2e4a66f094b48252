namespace MiriLia.NsUtility
{
    public static class FunzioniMatematiche
    {
        /// <summary>Reference sound pressure (Pa) of the sound pressure level.</summary>
        public const double P0 = 2e-5;

        /// <summary>The series with each level (dB) as sound pressure p0·10^(L/20) (Pa), rounded to the given decimals.</summary>
        public static TimeHistory dBToPascal(TimeHistory th, int decimali) => new()
        {
            Name = th.Name,
            Period = th.Period,
            Timestamps = th.Timestamps,
            Values = th.Values.Select(r => r?.Select(l => Math.Round(P0 * Math.Pow(10, l / 20), decimali)).ToArray()).ToArray()
        };

        /// <summary>The level (dB) of the sound pressure p (Pa), 20·lg(p/p0), rounded to the given decimals.</summary>
        public static double PascalToDb(double p, int decimali) => Math.Round(20 * Math.Log10(p / P0), decimali);

        /// <summary>
        /// Schroeder's backward integration (ISO 3382-2) of the sound pressures p sampled every dt
        /// seconds: at each sample the root of the energy that remains from it to the end,
        /// √(Σ_(k≥i) p_k²·dt), so that its level falls as the decay's integrated energy.
        /// </summary>
        public static double[] Schroeder(double[] p, double dt)
        {
            var ret = new double[p.Length];
            double energia = 0;
            for (int i = p.Length - 1; i >= 0; i--)
            {
                energia += p[i] * p[i] * dt;
                ret[i] = Math.Sqrt(energia);
            }
            return ret;
        }

        /// <summary>
        /// Energy mean of levels in dB: 10·lg((1/n)·Σ10^(L/10)).
        /// </summary>
        public static double MediadB(this IEnumerable<double> valori)
        {
            var livelli = valori.ToArray();
            return 10 * Math.Log10(livelli.Sum(l => Math.Pow(10, l / 10)) / livelli.Length);
        }

        /// <summary>Energy mean of several series, record by record and band by band (over the records all of them have).</summary>
        public static double[][] MediadB(IEnumerable<double[][]> serie)
        {
            var tutte = serie.ToArray();
            int n = tutte.Min(v => v.Length);
            return Enumerable.Range(0, n).Select(i => Enumerable.Range(0, tutte[0][i].Length).Select(j => MediadB(tutte.Select(v => v[i][j]))).ToArray()).ToArray();
        }

        /// <summary>
        /// The step nearest to x among the round steps d·10^n with d a divisor of 10 (1, 2, 5),
        /// so that ticks spaced by it fall on round values (e.g. 350 → 200 or 500, 700 → 500, 80 → 100);
        /// x itself when it is not positive.
        /// </summary>
        public static double RoundToNearestDivisor(double x)
        {
            if (!(x > 0))
                return x;
            var potenza = Math.Pow(10, Math.Floor(Math.Log10(x)));
            return new[] { 1d, 2, 5, 10 }.Select(d => d * potenza).MinBy(s => Math.Abs(s - x));
        }
    }
}
