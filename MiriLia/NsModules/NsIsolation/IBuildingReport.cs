using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>A building element that gets a report: a partition or a service equipment.</summary>
public interface IBuildingReport
{
    string Id { get; }
    string Display { get; }
    string Description { get; }
    double Area { get; }
    NoiseType NoiseType { get; }
    Room Ricevente { get; }
    Room Emittente { get; }
    IEnumerable<SourcePosition> Posizioni { get; }
    /// <summary>The indexes as the report gives them.</summary>
    List<IndexValues> IndexesReview { get; }
    /// <summary>The bands of the element's measurements, from low to high.</summary>
    IEnumerable<double> GetBands();
}
