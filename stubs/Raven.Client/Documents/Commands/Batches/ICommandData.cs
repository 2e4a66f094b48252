// Stand-in for RavenDB's Raven.Client.Documents.Commands.Batches command data: the writes a session's SaveChanges
// sends as one batch, here applied to the document folder.
using Newtonsoft.Json.Linq;
using Raven.Client.Documents.Session.TimeSeries;

namespace Raven.Client.Documents.Commands.Batches;

public interface ICommandData
{
    string Id { get; }
    void Execute(DocumentsFolder folder);
}

public class PutCommandData : ICommandData
{
    public PutCommandData(string id, string collection, JObject document)
    {
        Id = id;
        Collection = collection;
        Document = document;
    }

    public string Id { get; }
    public string Collection { get; }
    public JObject Document { get; }

    public void Execute(DocumentsFolder folder) => folder.Write(Collection, Id, Document);
}

public class DeleteCommandData : ICommandData
{
    public DeleteCommandData(string id)
    {
        Id = id;
    }

    public string Id { get; }

    public void Execute(DocumentsFolder folder) => folder.Delete(Id);
}

/// <summary>Appends (TimeSeriesEntry) and deletes ((DateTime From, DateTime To)) on one series, in the order given.</summary>
public class TimeSeriesBatchCommandData : ICommandData
{
    public TimeSeriesBatchCommandData(string id, string name)
    {
        Id = id;
        Name = name;
    }

    public string Id { get; }
    public string Name { get; }
    public List<object> Operations { get; } = new();

    public void Execute(DocumentsFolder folder)
    {
        var entries = new SortedList<DateTime, TimeSeriesEntry>();
        foreach (var e in folder.ReadTimeSeries(Id, Name)) entries[e.Timestamp] = e;
        foreach (var operation in Operations)
        {
            if (operation is TimeSeriesEntry append)
                entries[append.Timestamp] = append;
            else if (operation is ValueTuple<DateTime, DateTime> (var from, var to))
                foreach (var t in entries.Keys.Where(t => t >= from && t <= to).ToList())
                    entries.Remove(t);
        }
        folder.WriteTimeSeries(Id, Name, entries.Values.ToList());
    }
}
