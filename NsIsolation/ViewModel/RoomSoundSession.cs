using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries.Interface;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    /// <summary>
    /// A sound session offered for a building's positions: its measure categories to download, the
    /// role (main, background, contextual) and source position the user gives it, and whether it is
    /// already assigned.
    /// </summary>
    public class RoomSoundSession : ViewModelBase
    {
        private bool? _isSelected = false;
        private MeasureType _type = MeasureType.None;
        private string _sourcePosition;
        private bool _isSet;

        /// <summary>A session of the cloud.</summary>
        public RoomSoundSession(NsSoundSession session)
        {
            Session = session;
            Id = session.Internal.id;
            Name = session.Internal.name;
            SoundMeasureCategory = session.SoundMeasureCategory.ToList();
        }

        /// <summary>The session a measurement of the project came from: already assigned.</summary>
        public RoomSoundSession(Misura misura)
        {
            Id = misura.Metadata?.CloudSessionId;
            Name = misura.Document?.Name ?? misura.Name;
            _type = misura.Document?.MeasureType ?? MeasureType.None;
            _sourcePosition = misura.Document?.SourcePositionRead;
            _isSet = true;
            SoundMeasureCategory = new List<NsSoundMeasureCategory>();
        }

        public NsSoundSession Session { get; }
        public string Id { get; }
        public string Name { get; }
        public List<NsSoundMeasureCategory> SoundMeasureCategory { get; }

        /// <summary>Ticked (true), not ticked (false) or with only some of its categories ticked (null).</summary>
        public bool? IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); } }

        public MeasureType Type { get => _type; set { _type = value; OnPropertyChanged(nameof(Type)); } }

        public string SourcePosition { get => _sourcePosition; set { _sourcePosition = value; OnPropertyChanged(nameof(SourcePosition)); } }

        /// <summary>True once the session is assigned to a position.</summary>
        public bool IsSet { get => _isSet; set { _isSet = value; OnPropertyChanged(nameof(IsSet)); } }
    }
}
