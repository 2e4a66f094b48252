// Stand-in for RavenDB's Raven.Client.Documents.Session.TimeSeries.TimeSeriesEntry: one timestamped sample of a series.
namespace Raven.Client.Documents.Session.TimeSeries;

public class TimeSeriesEntry
{
    public DateTime Timestamp { get; set; }
    public double[] Values { get; set; }
}
