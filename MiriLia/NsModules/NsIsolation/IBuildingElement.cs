using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>An element of the building tree that measurements can be assigned to.</summary>
public interface IBuildingElement
{
    /// <summary>The names from the unit down to this element, joined by the separator ("\" when null).</summary>
    string GetPath(string separator = null);

    /// <summary>Every measurement assigned to this element and to the elements below it.</summary>
    IEnumerable<MeasureDoc> GetMeasures();

    /// <summary>The partition this element belongs to, or null.</summary>
    BuildingPartition GetPartition();

    /// <summary>The source position this element belongs to, or null.</summary>
    SourcePosition GetPosition();

    /// <summary>True when every measurement slot below this element has a measurement.</summary>
    bool IsComplete { get; }
}
