// Stand-in for RavenDB's Raven.Client.Documents.Session.ISessionDocumentTimeSeries: one named time series of one
// document. Appends and deletes wait for the session's SaveChanges; Get reads what is saved.
using Raven.Client.Documents.Session.TimeSeries;

namespace Raven.Client.Documents.Session;

public interface ISessionDocumentTimeSeries
{
    void Append(DateTime timestamp, IEnumerable<double> values, string tag = null);
    void Append(DateTime timestamp, double value, string tag = null);
    TimeSeriesEntry[] Get(DateTime? from = null, DateTime? to = null, int start = 0, int pageSize = int.MaxValue);
    void Delete(DateTime? from = null, DateTime? to = null);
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

    public void Append(DateTime timestamp, IEnumerable<double> values, string tag = null) =>
        _session.TimeSeriesCommand(_documentId, _name).Operations.Add(
            new TimeSeriesEntry { Timestamp = timestamp, Values = values.ToArray(), Tag = tag });

    public void Append(DateTime timestamp, double value, string tag = null) => Append(timestamp, new[] { value }, tag);

    public TimeSeriesEntry[] Get(DateTime? from = null, DateTime? to = null, int start = 0, int pageSize = int.MaxValue) =>
        _session.Folder.ReadTimeSeries(_documentId, _name)
            .Where(e => (from == null || e.Timestamp >= from) && (to == null || e.Timestamp <= to))
            .Skip(start).Take(pageSize).ToArray();

    public void Delete(DateTime? from = null, DateTime? to = null) =>
        _session.TimeSeriesCommand(_documentId, _name).Operations.Add((from ?? DateTime.MinValue, to ?? DateTime.MaxValue));
}
