/*
 * Wraps a Room for binding. Setting Floor writes to the room, raises the change and then calls the
 * callback, so the callback sees the room already updated.
 */
using MiriLia.NsUtility;
#nullable enable
namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class NsRoom: ViewModelBase
    {
        System.Action<int>? _changeFloorRoom;

        public NsRoom(Room room, System.Action<int>? changeFloorRoom)
        {
            this.Internal = room;
            _changeFloorRoom = changeFloorRoom;
        }

        public Room Internal { get; set; }

        public int Floor
        {
            get => this.Internal.Floor;
            set
            {
                this.Internal.Floor = value;
                base.OnPropertyChanged("Floor");
                _changeFloorRoom?.Invoke(value);
            }
        }

    }
}
