using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>Where the levels tables read the time histories of the measurements from.</summary>
public interface ITimeSerieService
{
    TimeHistory GetTimeHistoryByDocId(string docId, string name, double period, bool spettrale);
}

/// <summary>Reads the time histories from the project's store.</summary>
public class TimeSerieService : ITimeSerieService
{
    public TimeHistory GetTimeHistoryByDocId(string docId, string name, double period, bool spettrale) =>
        TimeSerie.GetTimeHistoryByDocId4(docId, name, period, spettrale);
}
