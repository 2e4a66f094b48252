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

/// <summary>Appends on one series; an entry replaces the one saved at the same time.</summary>
public class TimeSeriesBatchCommandData : ICommandData
{
    public TimeSeriesBatchCommandData(string id, string name)
    {
        Id = id;
        Name = name;
    }

    public string Id { get; }
    public string Name { get; }
    public List<TimeSeriesEntry> Appends { get; } = new();

    public void Execute(DocumentsFolder folder)
    {
        var entries = new SortedList<DateTime, TimeSeriesEntry>();
        foreach (var e in folder.ReadTimeSeries(Id, Name).Concat(Appends)) entries[e.Timestamp] = e;
        folder.WriteTimeSeries(Id, Name, entries.Values.ToList());
    }
}
