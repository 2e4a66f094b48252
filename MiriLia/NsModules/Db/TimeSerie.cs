using MiriLia.NsUtility;
using Raven.Client.Documents;
using Raven.Client.Documents.Operations.TimeSeries;
using Raven.Client.Documents.Session;
using Raven.Client.Documents.Session.TimeSeries;

namespace MiriLia.NsModules.Db;

/// <summary>
/// Access to the measurement database: documents and their time series (one per series name), kept
/// by the RavenDB client in DatabaseFolder.
/// </summary>
public static partial class TimeSerie
{
    private static IDocumentStore _store;

    /// <summary>Series names of the spectra of the minima and of the impulsive events (Italian, English).</summary>
    public const string NAME_SERIE_MINIMALSPECTRE = "SpettroDeiMinimi";
    public const string NAME_SERIE_IMPULSE = "Impulsi";
    public const string NAME_SERIE_IMPULSE_ENG = "Impulses";

    /// <summary>The database folder: %APPDATA%/MiriLia/Database unless set.</summary>
    public static string DatabaseFolder { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MiriLia", "Database");

    private static IDocumentStore Store
    {
        get
        {
            if (_store == null || _store.Urls[0] != DatabaseFolder)
                _store = new DocumentStore { Urls = [DatabaseFolder], Database = "MiriLia" }.Initialize();
            return _store;
        }
    }

    public static IDocumentSession OpenSession() => Store.OpenSession();

    public static void SaveChanges(IDocumentSession session) => session.SaveChanges();

    public static void CloseSession(IDocumentSession session) => session.Dispose();

    /// <summary>
    /// Stores the project document in the session, writing it at once when saveChanges. A
    /// project is marked as modified now, and its measurement documents are stored with it.
    /// </summary>
    public static void SaveProject(object project, bool saveChanges, IDocumentSession session)
    {
        session.Store(project);
        if (project is Project p)
            StoreDocumenti(p, session);
        if (saveChanges)
            session.SaveChanges();
    }

    /// <summary>
    /// The series name of the document docId; docId may be a measure's id, which reads that measure's
    /// series in the document that holds it, whatever name the caller uses.
    /// </summary>
    private static TimeSeriesEntry[] Leggi(string docId, string name, DateTime? from = null, DateTime? to = null)
    {
        using var session = OpenSession();
        var entries = session.TimeSeriesFor(docId, name).Get(from, to);
        var documento = entries.Length > 0 ? null : session.Query<Document>().FirstOrDefault(d => d.Misure.Any(m => m.Id == docId));
        return documento == null ? entries : session.TimeSeriesFor(documento.Id, documento.Misure.First(m => m.Id == docId).measureId).Get(from, to);
    }

    internal static TimeHistory ToTimeHistory(string name, IEnumerable<TimeSeriesEntry> entries, double period)
    {
        var list = entries.ToList();
        if (period == 0 && list.Count > 1)
            period = (list[1].Timestamp - list[0].Timestamp).TotalMilliseconds;
        return new TimeHistory
        {
            Name = name,
            Period = period,
            Timestamps = list.Select(e => e.Timestamp).ToArray(),
            Values = list.Select(e => e.Values).ToArray()
        };
    }

    /// <summary>
    /// The whole series name of the document, sampled every period ms (0: read from the first two
    /// samples). The stand-in keeps one series per name, so spectral and broadband series read alike.
    /// </summary>
    public static TimeHistory GetTimeHistoryByDocId4(string docId, string name, double period, bool spettrale)
    {
        var th = ToTimeHistory(name, Leggi(docId, name), period);
        th.Id = docId;
        return th;
    }

    /// <summary>The samples of the series that fall in the filter intervals (Start &lt;= t &lt;= End, as Raven's range reads them).</summary>
    public static TimeHistory GetTimeHistoryByDocId5(string docId, string name, List<IntervalloDateTime> filtro) =>
        ToTimeHistory(name, Leggi(docId, name).Where(e => IntervalloDateTime.PointIn(filtro, e.Timestamp, true)), 0);

    /// <summary>
    /// One array of samples per interval, without the samples inside the masks.
    /// </summary>
    public static List<TimeSeriesEntry[]> GetAllByDocId4(string docId, string name, List<IntervalloDateTime> intervalli, List<IntervalloDateTime> maschere)
    {
        var entries = Leggi(docId, name);
        return intervalli.Select(i => entries.Where(e => i.PointIn(e.Timestamp) && !IntervalloDateTime.PointIn(maschere, e.Timestamp, false)).ToArray()).ToList();
    }

    /// <summary>The samples from..to of the series name and, when given, of the reference series riferimento.</summary>
    public static TimeSeriesDetails GetAllByDocId(string docId, string name, DateTime from, DateTime to, string riferimento)
    {
        var details = new TimeSeriesDetails { Id = docId, Values = new() };
        foreach (var serie in string.IsNullOrEmpty(riferimento) ? [name] : new[] { name, riferimento })
            details.Values[serie] = [new TimeSeriesRangeResult { From = from, To = to, Entries = Leggi(docId, serie, from, to) }];
        return details;
    }

    /// <summary>Instant of the first sample of the series (MinValue when it is empty).</summary>
    public static DateTime FirstTimeStamp(string docId, string name, bool spettrale) =>
        Leggi(docId, name).FirstOrDefault()?.Timestamp ?? DateTime.MinValue;

    /// <summary>Instant of the last sample of the series (MinValue when it is empty).</summary>
    public static DateTime LastTimeStamp(string docId, string name, bool spettrale) =>
        Leggi(docId, name).LastOrDefault()?.Timestamp ?? DateTime.MinValue;

    public static TimeSeriesEntry[] TimeSeriesByTimeHistory(TimeHistory th) =>
        Enumerable.Range(0, th.Count).Select(i => new TimeSeriesEntry { Timestamp = th.Timestamps[i], Values = th.Values[i] }).ToArray();
}
