using MiriLia.NsModules.Interfaces;
using MiriLia.NsUtility;
using Raven.Client.Documents.Session.TimeSeries;

namespace MiriLia.NsModules.Db
{
    /// <summary>
    /// A noise source: the time intervals in which it is active.
    /// </summary>
    public partial class Sorgente
    {
        public Sorgente()
        {
        }

        /// <summary>A copy with the same intervals and settings and no levels yet.</summary>
        public Sorgente(Sorgente s)
        {
            Id = s.Id;
            Name = s.Name;
            Description = s.Description;
            Parameters = s.Parameters;
            Version = s.Version;
            Intervalli = s.Intervalli.ToList();
            Impulsi = s.Impulsi;
            Tonali = s.Tonali;
            Maschera = s.Maschera;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public List<IntervalloDateTime> Intervalli { get; set; } = new List<IntervalloDateTime>();

        /// <summary>
        /// The interval that holds the instant (bounds included), null when none does.
        /// </summary>
        public IntervalloDateTime GetIntervallo(DateTime istante)
        {
            return Intervalli?.FirstOrDefault(i => i.Start <= istante && istante <= i.End);
        }

        /// <summary>Names of the source that holds the audio recordings (Italian, English).</summary>
        public const string NAME_AUDIO = "Registrazioni audio";
        public const string NAME_AUDIO_ENG = "Audio recordings";

        public bool IsAudio => Name == NAME_AUDIO || Name == NAME_AUDIO_ENG;
        /// <summary>True when the source is used as a mask.</summary>
        public bool Maschera { get; set; }

        public static TimeSpan DurataIntervalli(List<IntervalloDateTime> intervalli) =>
            TimeSpan.FromTicks(intervalli?.Sum(i => i.Durata.Ticks) ?? 0);

        public string Description { get; set; }
        public SourceParameters Parameters { get; set; }
        public int Version { get; set; }

        /// <summary>Levels by document id, then by kind: one value per band (one for broadband).</summary>
        public Dictionary<string, Dictionary<LivelliSorgente, List<object>>> Livelli { get; set; } = new();
        /// <summary>Environmental level LA and source time, by time-slot name ("" for none).</summary>
        public Dictionary<string, (double La, TimeSpan Durata)> LivelloAmbientale { get; set; } = new();
        /// <summary>Corrected level LC by time-slot name.</summary>
        public Dictionary<string, double> LivelloCorretto { get; set; } = new();
        public List<ImpulsiSorgente> Impulsi { get; set; }
        public ComponentiTonali Tonali { get; set; }
        public int NumCampioni { get; set; }
        public TimeSpan DurataAttivazioneNelPeriodo { get; set; }
        public TimeSpan DurataComplessiva { get; private set; }
        public DateTime IstanteIniziale { get; set; }
        public DateTime IstanteFinale { get; set; }

        public void SetDurataComplessiva(TimeSpan durata) => DurataComplessiva = durata;
        /// <summary>Length of the source's period (from IstanteIniziale to IstanteFinale).</summary>
        public TimeSpan DurataPeriodo => IstanteFinale - IstanteIniziale;
        /// <summary>How many times the source turns on: its number of intervals.</summary>
        public int Ripetizioni => Intervalli.Count;
        /// <summary>A source cut to one period by GetSorgentiMultiPeriodo.</summary>
        public bool IsPartial { get; set; }

        /// <summary>
        /// Per parameter, the summary of the levels computed by SetLivelli (broadband values), under
        /// the names the summary tables show; levels not computed are missing.
        /// </summary>
        public Dictionary<string, Dictionary<LivelliSorgente, object>> LivelliSingoli => Livelli.ToDictionary(p => p.Key, p =>
        {
            var singoli = new Dictionary<LivelliSorgente, object> { { LivelliSorgente.DurataAttivazioni, DurataAttivazioneNelPeriodo } };
            foreach (var (livello, calcolato) in new[] {
                (LivelliSorgente.LAeP, LivelliSorgente.Leq), (LivelliSorgente.LAsp, LivelliSorgente.LeqSpalmato),
                (LivelliSorgente.LAFMax, LivelliSorgente.Lmax), (LivelliSorgente.IstanteLAFMax, LivelliSorgente.LmaxDateTime),
                (LivelliSorgente.LAFMin, LivelliSorgente.Lmin), (LivelliSorgente.IstanteLAFMin, LivelliSorgente.LminDateTime),
                (LivelliSorgente.Percentili, LivelliSorgente.Lpercentili) })
            {
                if (p.Value.TryGetValue(calcolato, out var valori) && valori.Count > 0)
                    singoli[livello] = valori[0];
            }
            return singoli;
        });

        /// <summary>True when the instant lies in one of the intervals.</summary>
        public bool InSorgente(DateTime istante) => GetIntervallo(istante) != null;

        /// <summary>The parts of the intervals inside the given one.</summary>
        public List<IntervalloDateTime> FiltraIntervalli(IntervalloDateTime intervallo) =>
            Intervalli.Select(i => Interseca(i, intervallo)).Where(i => i != null).ToList();

        /// <summary>First and last instant of the intervals inside the time slots (all of them when none).</summary>
        public void SetIstanteInizialeEFinale(List<FasciaOraria> fasce)
        {
            var intervalli = NelleFasce(fasce);
            if (intervalli.Count > 0)
            {
                IstanteIniziale = intervalli.Min(i => i.Start);
                IstanteFinale = intervalli.Max(i => i.End);
            }
        }

        /// <summary>
        /// The samples of the series parameterName of the document parameter, one array per interval of
        /// the source inside the time slots (the intervalliValidi), joined when they touch and
        /// unisciIntervalli is set. They are read from loadedSerie when given, otherwise from the database.
        /// </summary>
        public List<TimeSeriesEntry[]> GetIntervalliSerie(string parameter, string parameterName, List<FasciaOraria> fasce,
            out List<IntervalloDateTime> intervalliValidi, bool unisciIntervalli, TimeHistory loadedSerie)
        {
            intervalliValidi = NelleFasce(fasce);
            if (unisciIntervalli)
                intervalliValidi = IntervalloDateTime.MergeIntervalli(intervalliValidi, [], false).ToList();
            if (loadedSerie != null)
                return intervalliValidi.Select(i => TimeSerie.TimeSeriesByTimeHistory(loadedSerie.Filtra(i))).ToList();
            return TimeSerie.GetAllByDocId4(parameter, parameterName, intervalliValidi, maschere: null);
        }

        /// <summary>
        /// The whole source first, then one source per consecutive period of the given length from
        /// the first instant, each with the parts of the intervals inside its period (IstanteIniziale
        /// and IstanteFinale are the period's bounds). Periods with no activity are left out unless
        /// includiVuoti; with fasce only the time inside the slots counts; with intervallo only the
        /// time inside it; nome names the periods (with their number).
        /// </summary>
        public IEnumerable<Sorgente> GetSorgentiMultiPeriodo(int durata, TimeUnit unità, bool includiVuoti,
            List<FasciaOraria> fasce, IntervalloDateTime intervallo, string nome)
        {
            var intervalli = NelleFasce(fasce);
            if (intervallo != null)
                intervalli = intervalli.Select(i => Interseca(i, intervallo)).Where(i => i != null).ToList();
            var tutta = new Sorgente(this) { Intervalli = intervalli };
            tutta.SetIstanteInizialeEFinale(null);
            yield return tutta;
            var passo = TimeSpan.FromMilliseconds(durata);
            int n = 0;
            for (var t = tutta.IstanteIniziale; passo > TimeSpan.Zero && t < tutta.IstanteFinale; t += passo)
            {
                var periodo = new IntervalloDateTime(t, t + passo);
                var parte = new Sorgente(this)
                {
                    Name = $"{nome ?? Name} {++n}",
                    Intervalli = intervalli.Select(i => Interseca(i, periodo)).Where(i => i != null).ToList(),
                    IstanteIniziale = periodo.Start,
                    IstanteFinale = periodo.End,
                    IsPartial = true
                };
                if (includiVuoti || parte.Intervalli.Count > 0)
                    yield return parte;
            }
        }

        private List<IntervalloDateTime> NelleFasce(List<FasciaOraria> fasce)
        {
            var fasceValide = fasce?.Where(f => f != null).ToList();
            if (!(fasceValide?.Count > 0))
                return Intervalli.ToList();
            return Intervalli.SelectMany(i => fasceValide.SelectMany(f => f.Maschera(i)).Select(m => m.Intervallo))
                .OrderBy(i => i.Start).ToList();
        }

        private static IntervalloDateTime Interseca(IntervalloDateTime a, IntervalloDateTime b)
        {
            var start = a.Start > b.Start ? a.Start : b.Start;
            var end = a.End < b.End ? a.End : b.End;
            return end > start ? new IntervalloDateTime(start, end) { Id = a.Id, Max = a.Max, MaxTimestamp = a.MaxTimestamp, Rumore = a.Rumore } : null;
        }
    }
}
