using MiriLia.NsModules;
using MiriLia.NsModules.NsIsolation;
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
        /// <summary>Floor plan with the room highlighted, and the plan point picked inside the room.</summary>
        public System.Drawing.Bitmap? Map { get; set; }
        public System.Drawing.Point? Position { get; set; }
        public Apartment Parent { get; set; }
        /// <summary>The partitions for which this room is the receiving room.</summary>
        public List<BuildingPartition> Partitions { get; set; } = new();
        public List<BuildingEquipment> Impianti { get; set; } = new();

        public static Room GetExternalRoom(string name, string description) =>
            new Room { Id = ID_EXTERN_ROOM, Name = name, Description = description };

        /// <summary>The room outside the building as this room's partitions face it: on this room's floor.</summary>
        public Room GetExternalRoom(Room externRoom) =>
            new Room { Id = externRoom.Id, Name = externRoom.Name, Description = externRoom.Description, Floor = Floor };

        /// <summary>The partitions of the building that have this room on either side.</summary>
        public IEnumerable<BuildingPartition> GetAllPartitions(IEnumerable<Apartment> apartments) =>
            Building.GetAllPartitions(apartments).Where(p => p.R1 == this || p.R2 == this);

        [JsonIgnore]
        public string Display => Name;

        public override string ToString() => Name;
    }
}
