// Stand-in for RavenDB's Raven.Client.Documents.Operations.TimeSeries.TimeSeriesDetails/TimeSeriesRangeResult: the ranges
// of entries read for a document, by series name. Entries is a field: callers resize it in place.
using Raven.Client.Documents.Session.TimeSeries;

namespace Raven.Client.Documents.Operations.TimeSeries;

public class TimeSeriesDetails
{
    public string Id { get; set; }
    public Dictionary<string, List<TimeSeriesRangeResult>> Values { get; set; }
}

public class TimeSeriesRangeResult
{
    public DateTime From;
    public DateTime To;
    public TimeSeriesEntry[] Entries;
}
