using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>The building as the tree shows it: one node per unit.</summary>
public class BuildingTree
{
    public BuildingTree(Building building)
    {
        Internal = building;
        Apartments = building.Apartments.Select(a => new ApartmentTree(a)).ToList();
    }

    public Building Internal { get; }
    public List<ApartmentTree> Apartments { get; }
}

/// <summary>A unit's node; below it the tree shows the building elements themselves.</summary>
public class ApartmentTree
{
    public ApartmentTree(Apartment apartment)
    {
        Internal = apartment;
    }

    public Apartment Internal { get; }

    /// <summary>The node's text in the tree's paths: the unit's name.</summary>
    public override string ToString() => Internal.Name;

    /// <summary>The element when it is one of this unit's rooms, partitions, equipment or their measurement slots.</summary>
    public object GetTreeElement(object element)
    {
        var rooms = Internal.Rooms;
        var elements = rooms.Cast<object>()
            .Concat(rooms.SelectMany(r => r.Partitions))
            .Concat(rooms.SelectMany(r => r.Partitions).SelectMany(p => p.Posizioni))
            .Concat(rooms.SelectMany(r => r.Partitions).SelectMany(p => p.Posizioni).SelectMany(p => p.Misure))
            .Concat(rooms.SelectMany(r => r.Impianti))
            .Concat(rooms.SelectMany(r => r.Impianti).SelectMany(e => e.Misure));
        return elements.FirstOrDefault(e => ReferenceEquals(e, element));
    }
}
