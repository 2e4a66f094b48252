using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using Newtonsoft.Json;

namespace MiriLia.NsUtility
{
    [JsonObject(IsReference = true)]
    public class Room
    {
        /// <summary>Id of the room outside the building that facade and ground partitions face.</summary>
        public const string ID_EXTERN_ROOM = "EXTERN";

        public Room()
        {
        }

        /// <summary>A new room of the building, with its own id.</summary>
        public Room(bool newRoom)
        {
            if (newRoom)
                Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Floor { get; set; }
        /// <summary>Surface in m².</summary>
        public double Area { get; set; }
        /// <summary>Volume in m³.</summary>
        public double Volume { get; set; }
        public Apartment Parent { get; set; }
        /// <summary>The partitions for which this room is the receiving room.</summary>
        public List<BuildingPartition> Partitions { get; set; } = new();
        public List<BuildingEquipment> Impianti { get; set; } = new();

        public static Room GetExternalRoom(string name, string description) =>
            new Room { Id = ID_EXTERN_ROOM, Name = name, Description = description };

        public override string ToString() => Name;
    }
}
