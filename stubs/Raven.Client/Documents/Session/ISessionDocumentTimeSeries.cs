// Stand-in for RavenDB's Raven.Client.Documents.Session.ISessionDocumentTimeSeries: one named time series of one
// document. Appends wait for the session's SaveChanges; Get reads what is saved.
using Raven.Client.Documents.Session.TimeSeries;

namespace Raven.Client.Documents.Session;

public interface ISessionDocumentTimeSeries
{
    void Append(DateTime timestamp, IEnumerable<double> values);
    void Append(DateTime timestamp, double value);
    TimeSeriesEntry[] Get(DateTime? from = null, DateTime? to = null);
}

class SessionDocumentTimeSeries : ISessionDocumentTimeSeries
{
    readonly DocumentSession _session;
    readonly string _documentId;
    readonly string _name;

    public SessionDocumentTimeSeries(DocumentSession session, string documentId, string name)
    {
        _session = session;
        _documentId = documentId;
        _name = name;
    }

    public void Append(DateTime timestamp, IEnumerable<double> values) =>
        _session.TimeSeriesCommand(_documentId, _name).Appends.Add(new TimeSeriesEntry { Timestamp = timestamp, Values = values.ToArray() });

    public void Append(DateTime timestamp, double value) => Append(timestamp, new[] { value });

    /// <summary>
    /// A series with nothing saved gives an empty array here, whereas RavenDB returns null.
    /// </summary>
    public TimeSeriesEntry[] Get(DateTime? from = null, DateTime? to = null) =>
        _session.Folder.ReadTimeSeries(_documentId, _name)
            .Where(e => (from == null || e.Timestamp >= from) && (to == null || e.Timestamp <= to)).ToArray();
}
