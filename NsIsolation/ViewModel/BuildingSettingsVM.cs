/*
 * Backs a multi-page building settings wizard and the dialog that edits an existing building: it
 * holds the name, floor counts, floor plans, units, rooms, partitions, equipment, standards and
 * frequency range as bindable state, and GetBuilding assembles a Building from it. The constructor
 * seeds one default unit with one room, then replaces them from the given building when there is
 * one; with no building it runs in wizard mode, where IsModified is held false. Selecting a unit
 * rebuilds Rooms and the floor list; selecting a room or unit rebuilds the partition, equipment
 * and candidate-room lists through InitPartitions. Setting WizardPage rebuilds a temporary project
 * and points the building tree at the download or measures view model. The assign commands copy
 * the session measures ticked in those view models onto the position chosen in the tree.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsModules.NsIsolation.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows;
using System.ComponentModel;
using MiriLia.NsModules.Db;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using MiriLia.NsUtility;
using Telerik.Windows.Data;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ResourceDictionaries.Interface;
using Rocket.PdfGenerator;
using System.Windows.Documents;
using FastReport;
using System.Windows.Input;
using System.Drawing;
using System.Diagnostics.Eventing.Reader;
using Utility = MiriLia.NsModules.ResourceDictionaries.Utility;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    using Modules = MiriLia.NsModules.Db.Modules;
    /// <summary>
    /// The IDataErrorInfo indexer validates only Name, and Error always returns an empty string, so
    /// errors are reported per property.
    /// </summary>
    public class BuildingSettingsVM : NsUtility.ViewModelBase, INoiseStudioParent, IDataErrorInfo
    {
        /// <summary>
        /// The owning view model. It provides the wait cursor, the license used to load projects,
        /// and the context passed to the download and measures view models that WizardPage creates.
        /// </summary>
        private IsolationMainVM _mainVM;

        /// <summary>
        /// Wizard mode is derived rather than stored: it holds exactly when the constructor got no
        /// building. While it holds, the IsModified setter stores false whatever value it is given.
        /// </summary>
        private bool _isWizard => _oldBuilding == null;

        /// <summary>
        /// The building being edited, or null in wizard mode. GetBuilding reuses its Id, and
        /// ValidatingName skips the duplicate-name check when it is set.
        /// </summary>
        private Building _oldBuilding;

        #region Pagina del wizard

        /// <summary>
        /// Page indices compared with WizardPage and switched on in UpdatePageHeader. Any other
        /// index falls back to the general header.
        /// </summary>
        private const int PAGE_GENERAL = 0;
        private const int PAGE_DOWNLOAD = 1;
        private const int PAGE_PLAINMAP = 2;
        private const int PAGE_UNITS = 3;
        private const int PAGE_ROOMS = 4;
        private const int PAGE_MEASURES = 5;
        private const int PAGE_END = 6;

        #endregion


        /// <summary>
        /// Count how many plan are been asynch loading.
        /// </summary>
        private int _numPlanLoading = 0;


        /// <summary>
        /// Lock the thread accessing the member _numPlanLoading by incrementing and decrementing it.
        /// </summary>
        private object _setBusyPlanLock = new object();


        /// <summary>
        /// Action that allow hilighting the selected room in the map.
        /// </summary>
        public Action<System.Drawing.Point?> HilightRoomAction { get; set; }

        /// <summary>
        /// Action that allow hilighting the selected partition in the map.
        /// </summary>
        public Action<System.Drawing.Point?> HilightPartitionAction { get; set; }

        /// <summary>
        /// Action to load assigned measure of the selected position
        /// </summary>
        public Func<Room, Dictionary<string, Dictionary<string, Dl5>>> GetMisurazioni { get; set; }

        /// <summary>
        /// Action called when a partition is cloned.
        /// </summary>
        public Action<BuildingPartition>? ClonedPartitionAction { get; set; }

        /// <summary>
        /// An extern room for partition on building external part.
        /// </summary>
        private Room _externRoom = Room.GetExternalRoom(Utility.LoadString("ExternRoomName"), Utility.LoadString("ExternRoomDesc"));

        #region proprietà

        public string? BusyMessage { get; set; } = string.Empty;

        /// <summary>
        /// Backing flag for IsModified. It is only written through the property, so the wizard-mode
        /// rule always applies.
        /// </summary>
        private bool _isModified = false;

        /// <summary>
        /// Text shown while floor plans load. The IsBusyPlan setter sets it to a resource string or
        /// to empty.
        /// </summary>
        private string _busyMessagePlan = string.Empty;

        //It contains loaded map of each floor
        private Dictionary<int, BitmapSource> _floorsMap = new Dictionary<int, BitmapSource>();

        //The existing Projects.
        private List<NsProject> _existingProjects = new List<NsProject>();

        #endregion

        #region Proprietà bindate
        /// <summary>
        /// The collection of partition types.
        /// </summary>
        public List<NsPartitionType> PartitionTypes { get; set; } = new List<NsPartitionType>();

        /// <summary>
        /// The collection of plant types.
        /// </summary>
        public List<NsEquipmentType> TipologieImpianti { get; set; } = new List<NsEquipmentType>();

        /// <summary>
        /// The collection of noise types.
        /// </summary>
        public List<NsNoiseType> NoiseTypes { get; set; } = new List<NsNoiseType>();

        /// <summary>
        /// The collection view model of the measures, used in the measures page of the wizard.
        /// </summary>
        public RoomMeasurementsVM RoomMeasurements { get => _roomMeasurements; set { _roomMeasurements = value; OnPropertyChanged(nameof(RoomMeasurements)); } }
        /// <summary>
        /// Starts as a parameterless instance. When the measures page is entered and the download
        /// page has workspaces, WizardPage replaces it with one built from that page's workspaces
        /// and sessions.
        /// </summary>
        private RoomMeasurementsVM _roomMeasurements = new RoomMeasurementsVM();

        /// <summary>
        /// The collection view model used for download the measures, used in the second page of the wizard.
        /// </summary>
        public DownloadPageVM DownloadPage { get => _downloadPage; set { _downloadPage = value; OnPropertyChanged(nameof(DownloadPage)); } }
        /// <summary>
        /// Starts as a parameterless instance. WizardPage replaces it when the download page is
        /// entered and FilteredSoundSessions reports zero items. A null collection compares unequal
        /// to zero, so it does not trigger the replacement.
        /// </summary>
        private DownloadPageVM _downloadPage = new DownloadPageVM();

        /// <summary>
        /// Candidate low bands, rebuilt by InitFrequencyBands so that they reach at least the
        /// selected high band.
        /// </summary>
        private RadObservableCollection<FrequencyBand> _lowFrequencyBands = new RadObservableCollection<FrequencyBand>();
        private FrequencyBand _lowFrequencyBand = new FrequencyBand(50, true);
        public RadObservableCollection<FrequencyBand> LowFrequencyBands { get => _lowFrequencyBands; set { _lowFrequencyBands = value; OnPropertyChanged(nameof(LowFrequencyBands)); } }
        /// <summary>
        /// The setter acts only when the value differs. It marks the settings modified, then calls
        /// InitFrequencyBands so the high band list can be rebuilt to start at the new low value.
        /// InitFrequencyBands assigns this property again, and its _onInitFrequency guard stops
        /// that from recursing.
        /// </summary>
        public FrequencyBand LowFrequencyBand { get => _lowFrequencyBand; set { if (_lowFrequencyBand != value) { IsModified = true; _lowFrequencyBand = value; OnPropertyChanged(nameof(LowFrequencyBand)); InitFrequencyBands(); } } }

        /// <summary>
        /// Candidate high bands, rebuilt by InitFrequencyBands so that they start no higher than
        /// the selected low band.
        /// </summary>
        private RadObservableCollection<FrequencyBand> _highFrequencyBands = new RadObservableCollection<FrequencyBand>();
        private FrequencyBand _highFrequencyBand = new FrequencyBand(5000, true);
        public RadObservableCollection<FrequencyBand> HighFrequencyBands { get => _highFrequencyBands; set { _highFrequencyBands = value; OnPropertyChanged(nameof(HighFrequencyBands)); } }
        /// <summary>
        /// Mirrors LowFrequencyBand: a different value marks the settings modified and re-runs
        /// InitFrequencyBands, which may rebuild LowFrequencyBands up to the new high value.
        /// </summary>
        public FrequencyBand HighFrequencyBand { get => _highFrequencyBand; set { if (_highFrequencyBand != value) { IsModified = true; _highFrequencyBand = value; OnPropertyChanged(nameof(HighFrequencyBand)); InitFrequencyBands(); } } }

        private string _header = string.Empty;
        /// <summary>
        /// Set once in the constructor: the new-project header in wizard mode, otherwise the
        /// settings header followed by the building's name.
        /// </summary>
        public string Header { get => _header; set { _header = value; OnPropertyChanged(nameof(Header)); } }

        private RadObservableCollection<Room> _rooms = new RadObservableCollection<Room>();
        /// <summary>
        /// Rooms of the selected unit, shown in the rooms grid. AddRoomCommand adds to this
        /// collection only. A new room joins SelectedUnit.Rooms when its grid row passes validation
        /// in UpdatedRoomCommand.
        /// </summary>
        public RadObservableCollection<Room> Rooms { get => _rooms; set { _rooms = value; OnPropertyChanged(nameof(Rooms)); } }

        private RadObservableCollection<BuildingPartition> _partitions = new RadObservableCollection<BuildingPartition>();
        /// <summary>
        /// Partitions shown in the grid, filled by InitPartitions according to what is selected.
        /// Added or cloned partitions land here first and reach the room's own list only when their
        /// row edit ends.
        /// </summary>
        public RadObservableCollection<BuildingPartition> Partitions { get => _partitions; set { _partitions = value; OnPropertyChanged(nameof(Partitions)); } }

        private RadObservableCollection<BuildingEquipment> _equipments = new RadObservableCollection<BuildingEquipment>();
        /// <summary>
        /// Equipment shown in the grid, filled by InitPartitions. AddEquipmentCommand and
        /// CloneEquipmentCommand add to both this collection and the selected room's Impianti.
        /// </summary>
        public RadObservableCollection<BuildingEquipment> Equipments { get => _equipments; set { _equipments = value; OnPropertyChanged(nameof(Equipments)); } }

        private BitmapSource _floorMap;
        /// <summary>
        /// Plan of SelectedFloor, excluded from Json.NET serialization. It is set from _floorsMap
        /// when the floor changes, or directly by LoadBuildingMapCommand.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public BitmapSource FloorMap { get => _floorMap; set { _floorMap = value; OnPropertyChanged(nameof(FloorMap)); } }

        private BitmapSource _roomMap;
        /// <summary>
        /// Image shown for the current room or partition. It can come from the room's own map, a
        /// partition or neighbour map, or the plan of the selected unit's floor.
        /// </summary>
        public BitmapSource RoomMap { get => _roomMap; set { _roomMap = value; OnPropertyChanged(nameof(RoomMap)); } }

        private string _name = string.Empty;
        /// <summary>
        /// Does not mark the settings modified, but raises both accept flags so that buttons
        /// depending on a valid, unused name refresh as the user types.
        /// </summary>
        public string Name { get => _name; set { _name = value; OnPropertyChanged(nameof(Name)); OnPropertyChanged(nameof(CanAccept)); OnPropertyChanged(nameof(CanAcceptGeneral)); } }

        private string _description = string.Empty;
        /// <summary>
        /// Unlike Name, a description change marks the settings modified.
        /// </summary>
        public string Description { get => _description; set { _description = value; OnPropertyChanged(nameof(Description)); IsModified = true; } }

        private int _numFloors = 1;
        private int _numSubFloor = 0;
        /// <summary>
        /// Only a different value does anything. Floors is rebuilt as
        /// Enumerable.Range(-NumSubFloors, NumFloors + NumSubFloors); for example 3 floors and 1
        /// subfloor give Range(-1, 4), which is -1, 0, 1, 2. RefreshUnitFloors then trims every
        /// unit that now reaches past the top floor.
        /// </summary>
        public int NumFloors { get => _numFloors; set { if (_numFloors != value) { IsModified = true; _numFloors = value; OnPropertyChanged(nameof(NumFloors)); Floors = new ObservableCollection<int>(Enumerable.Range(-NumSubFloors, NumFloors + NumSubFloors)); OnPropertyChanged(nameof(IsReadonlyApartmentInteralFloors)); RefreshUnitFloors(); } } }
        public int NumSubFloors
        {
            get => _numSubFloor;
            set
            {
                if (_numSubFloor != value)
                {
                    IsModified = true;
                    _numSubFloor = value;
                    OnPropertyChanged(nameof(NumSubFloors));
                    // Same floor range as NumFloors uses. For example 1 floor with 2 subfloors
                    // gives Range(-2, 3), which is -2, -1, 0.
                    Floors = new ObservableCollection<int>(Enumerable.Range(-NumSubFloors, NumFloors + NumSubFloors));
                }
            }
        }

        private ObservableCollection<int> _floors = new ObservableCollection<int>();
        public ObservableCollection<int> Floors { get => _floors; set { _floors = value; OnPropertyChanged(nameof(Floors)); } }

        private int _SelectedFloor = 0;
        /// <summary>
        /// Switching floor shows that floor's plan, or null when no plan has been loaded for it.
        /// </summary>
        public int SelectedFloor { get => _SelectedFloor; set { _SelectedFloor = value; OnPropertyChanged(nameof(SelectedFloor)); FloorMap = _floorsMap.ContainsKey(SelectedFloor) ? _floorsMap[SelectedFloor] : null; } }


        #region Unità Abitative e locali

        private int _numBuildingUnity = 1;
        public int NumBuildingUnity { get => _numBuildingUnity; set { _numBuildingUnity = value; OnPropertyChanged(nameof(NumBuildingUnity)); } }

        private RadObservableCollection<Apartment> _buildingUnit = new RadObservableCollection<Apartment>();
        /// <summary>
        /// All units of the building. The constructor replaces the default single unit with the
        /// given building's apartments, and GetBuilding and the temporary wizard project both take
        /// a list copy of this collection.
        /// </summary>
        public RadObservableCollection<Apartment> BuildingUnits { get => _buildingUnit; set { _buildingUnit = value; OnPropertyChanged(nameof(BuildingUnits)); } }

        private RadObservableCollection<NsProject> _projects = new RadObservableCollection<NsProject>();
        /// <summary>
        /// Holds at most one temporary project. WizardPage rebuilds it, and the building tree is
        /// built from it.
        /// </summary>
        public RadObservableCollection<NsProject> Projects { get => _projects; set { _projects = value; OnPropertyChanged(nameof(Projects)); } }
        private Apartment _selectedUnit;

        public Apartment SelectedUnit
        {
            get { return _selectedUnit; }
            set
            {
                // InitRooms runs before the change notifications so that Rooms already matches the
                // new unit when bound views read it.
                _selectedUnit = value;
                InitRooms();
                OnPropertyChanged(nameof(SelectedUnit));
                OnPropertyChanged(nameof(IsReadOnlyRooms));
                OnPropertyChanged(nameof(IsReadOnlyPartitions));
                OnPropertyChanged(nameof(IsReadOnlyEquipments));
                // The floor list is emptied first, so a null unit leaves it empty.
                AvailableFloors.Clear();
                if (_selectedUnit != null)
                {
                    // A unit covers Floors consecutive floors from Floor. For example, Floor 1
                    // with Floors 2 gives 1 and 2.
                    AvailableFloors = new RadObservableCollection<int>(Enumerable.Range(_selectedUnit.Floor, _selectedUnit.Floors));
                    // When the unit's floor has no plan loaded, RoomMap keeps its previous image.
                    if (_floorsMap.ContainsKey(_selectedUnit.Floor))
                    {
                        RoomMap = _floorsMap[_selectedUnit.Floor];
                    }
                }

                // Runs last so that the partition, equipment and candidate-room lists are rebuilt
                // against the unit that has just been set.
                InitPartitions();
            }
        }

        private Room _selectedRoom;
        public Room SelectedRoom
        {
            get { return _selectedRoom; }
            set
            {
                // The value WizardCursor(true) returns is handed back to WaitCursor in finally, so
                // the cursor call is paired even when map conversion or InitPartitions throws.
                // Exceptions are logged and not rethrown, and the new selection stays set.
                var stop = _mainVM.ComandiGrafici.WaitCursor(true);
                try
                {
                    _selectedRoom = value;
                    OnPropertyChanged(nameof(SelectedRoom));
                    OnPropertyChanged(nameof(IsReadOnlyPartitions));
                    OnPropertyChanged(nameof(IsReadOnlyEquipments));
                    // Image sources are tried in order. First the room's own map; then, if both
                    // coordinates of its position are non-zero, a highlight on the current image,
                    // leaving RoomMap unchanged; otherwise the plan of the unit's floor. A
                    // position of (0, 120) fails the non-zero test and falls through to the floor
                    // plan.
                    if (_selectedRoom?.Map != null)
                    {
                        RoomMap = _selectedRoom.Map.ConvertToSource();
                    }
                    else if (_selectedRoom?.Position != null && _selectedRoom.Position.Value.X != 0 && _selectedRoom.Position.Value.Y != 0)
                    {
                        HilightRoomAction?.Invoke(_selectedRoom?.Position);
                    }
                    else if (SelectedUnit?.Floor != null && _floorsMap.ContainsKey(SelectedUnit.Floor))
                    {
                        RoomMap = _floorsMap[SelectedUnit.Floor];
                    }
                    // Partitions and equipment are rebuilt for the new room, or for the unit when
                    // the room is null.
                    InitPartitions();
                }
                catch (Exception ex)
                {
                    BaseLogged.log.Error(ex);
                }
                finally
                {
                    _mainVM.ComandiGrafici.WaitCursor(stop);
                }
            }
        }

        /// <summary>
        /// Rooms can be edited only with a unit selected. Partitions and equipment also need a
        /// selected room, and the delete and add commands check these flags.
        /// </summary>
        public bool IsReadOnlyRooms { get { return SelectedUnit == null; } }
        public bool IsReadOnlyPartitions { get { return SelectedUnit == null || SelectedRoom == null; } }
        public bool IsReadOnlyEquipments { get { return SelectedUnit == null || SelectedRoom == null; } }

        /// <summary>
        /// With a single-floor building, the unit's floor span has nothing to choose from, so the
        /// view makes it read-only.
        /// </summary>
        public bool IsReadonlyApartmentInteralFloors => NumFloors == 1;

        private RadObservableCollection<int> _availableFloors = new RadObservableCollection<int>();
        public RadObservableCollection<int> AvailableFloors { get => _availableFloors; set { _availableFloors = value; OnPropertyChanged(nameof(AvailableFloors)); } }

        private RadObservableCollection<Room> _availableRooms = new RadObservableCollection<Room>();
        /// <summary>
        /// Candidate rooms for a partition's other side. InitPartitions fills it only when a room
        /// is selected, and adds the external room to the candidates.
        /// </summary>
        public RadObservableCollection<Room> AvailableRooms { get => _availableRooms; set { _availableRooms = value; OnPropertyChanged(nameof(AvailableRooms)); } }

        private RadObservableCollection<Room> _availableRoomsForEquipment = new RadObservableCollection<Room>();
        /// <summary>
        /// Candidate rooms for equipment. These are the same candidates when a room is selected,
        /// the unit's rooms when only a unit is selected, and every room of the building otherwise.
        /// </summary>
        public RadObservableCollection<Room> AvailableRoomsForEquipment { get => _availableRoomsForEquipment; set { _availableRoomsForEquipment = value; OnPropertyChanged(nameof(AvailableRoomsForEquipment)); } }

        private BuildingPartition _selectedPartition;
        public BuildingPartition SelectedPartition
        {
            get { return _selectedPartition; }
            set
            {
                // Selecting a partition tries to show its map or highlight its neighbour, then
                // hides the Building noise type from the choices.
                _selectedPartition = value;
                    OnPropertyChanged(nameof(SelectedPartition));
                    HilightPartition();
                    HideNoiseType();
                }

        }

        private BuildingEquipment _selectedEquipment;
        public BuildingEquipment SelectedEquipment
        {
            get => _selectedEquipment;
            set
            {
                // Plain selection, used by the delete and clone equipment commands.
                _selectedEquipment = value;
                    OnPropertyChanged(nameof(SelectedEquipment));
                }
        }

        /// <summary>
        /// A text summary of the general page, rebuilt on each read from resource labels and the
        /// current name, description and floor counts.
        /// </summary>
        public string RiepilogoEdificio
        {
            get
            {
                var sb = new StringBuilder();
                sb.AppendLine($"{Utility.LoadString("NameLabel")}: {Name}");
                sb.AppendLine($"{Utility.LoadString("DescriptionLabel")}: {Description}");
                sb.AppendLine($"{Utility.LoadString("NumberFloorLabel")}: {NumFloors}");
                sb.AppendLine($"{Utility.LoadString("NumberSubFloorLabel")}: {NumSubFloors}");

                return sb.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Backing field of WizardPage. It starts on the general page.
        /// </summary>
        private int _wizardPage = 0;

        private string _CurrentPageHeader = string.Empty;
        public string CurrentPageHeader { get => _CurrentPageHeader; set { _CurrentPageHeader = value; OnPropertyChanged(nameof(CurrentPageHeader)); } }
        private List<NormativaBuilding> _normative = new List<NormativaBuilding>();
        public List<NormativaBuilding> NormativeMisurazione { get => _normative; set { _normative = value; OnPropertyChanged(nameof(NormativeMisurazione)); } }

        private NormativaBuilding _normativaMeasurementSelected;
        /// <summary>
        /// IsModified is assigned, not only raised. With a previous selection it is true when the
        /// names differ; with none it is true when the new name is non-empty. For example, choosing
        /// a standard named X over X gives false. SpettriPermessi is then rebuilt from the new
        /// standard's Spectre list, or emptied for null, but SpectreType is left as it was.
        /// </summary>
        public NormativaBuilding NormativaMeasurementSelected { get => _normativaMeasurementSelected; set { IsModified = !_normativaMeasurementSelected?.Name.Equals(value?.Name) ?? !string.IsNullOrEmpty(value?.Name); _normativaMeasurementSelected = value; OnPropertyChanged(nameof(NormativaMeasurementSelected)); SpettriPermessi = new RadObservableCollection<NsSpectreType>(value?.Spectre.Select(s => new NsSpectreType(s)) ?? new List<NsSpectreType>()); } }

        private List<NormativaBuilding> _normativeValutazione = new List<NormativaBuilding>();
        public List<NormativaBuilding> NormativeValutazione { get => _normativeValutazione; set { _normativeValutazione = value; OnPropertyChanged(nameof(NormativeValutazione)); } }

        private NormativaBuilding _normativaRatingSelected;
        /// <summary>
        /// Same name comparison as NormativaMeasurementSelected decides IsModified; this standard
        /// carries no spectrum list.
        /// </summary>
        public NormativaBuilding NormativaRatingSelected { get => _normativaRatingSelected; set { IsModified = !_normativaRatingSelected?.Name.Equals(value?.Name) ?? !string.IsNullOrEmpty(value?.Name); _normativaRatingSelected = value; OnPropertyChanged(nameof(NormativaRatingSelected)); } }

        private List<StandardIndex> _riferimentiNormativi = new List<StandardIndex>();
        public List<StandardIndex> RiferimentiNormativi { get => _riferimentiNormativi; set { _riferimentiNormativi = value; OnPropertyChanged(nameof(RiferimentiNormativi)); } }

        private StandardIndex _rferimentoNormativoSelected;
        /// <summary>
        /// Compares by Reference, then InitClassi pushes the new standard's territorial classes
        /// into ClassiEdificio and into every unit.
        /// </summary>
        public StandardIndex RiferimentoNormativoSelected { get => _rferimentoNormativoSelected; set { IsModified = !_rferimentoNormativoSelected?.Reference.Equals(value?.Reference) ?? !string.IsNullOrEmpty(value?.Reference); _rferimentoNormativoSelected = value; OnPropertyChanged(nameof(RiferimentoNormativoSelected)); InitClassi(); } }

        private List<NormativaBuilding> _normativeEquipment = new List<NormativaBuilding>();
        public List<NormativaBuilding> NormativeEquipment { get => _normativeEquipment; set { _normativeEquipment = value; OnPropertyChanged(nameof(NormativeEquipment)); } }

        private NormativaBuilding _normativaEquipmentSelected;
        /// <summary>
        /// Same name rule for IsModified. EquipmentSpettriPermessi is rebuilt from the standard's
        /// Spectre list, or emptied for null.
        /// </summary>
        public NormativaBuilding NormativaEquipmentSelected { get => _normativaEquipmentSelected; set { IsModified = !_normativaEquipmentSelected?.Name.Equals(value?.Name) ?? !string.IsNullOrEmpty(value?.Name); _normativaEquipmentSelected = value; OnPropertyChanged(nameof(NormativaEquipmentSelected)); EquipmentSpettriPermessi = new RadObservableCollection<NsSpectreType>(value?.Spectre.Select(s => new NsSpectreType(s)) ?? new List<NsSpectreType>()); } }

        private RadObservableCollection<NsSpectreType> _spettriPermessi = new RadObservableCollection<NsSpectreType>();
        public RadObservableCollection<NsSpectreType> SpettriPermessi { get => _spettriPermessi; set { _spettriPermessi = value; OnPropertyChanged(nameof(SpettriPermessi)); } }

        private NsSpectreType _spectreType = new NsSpectreType(NsUtility.SpectreType.Ip);
        /// <summary>
        /// IsModified is true only when the Ids differ; a null on either side compares as a null
        /// Id.
        /// </summary>
        public NsSpectreType SpectreType { get => _spectreType; set { IsModified = _spectreType?.Id != value?.Id; _spectreType = value; OnPropertyChanged(nameof(SpectreType)); } }

        private RadObservableCollection<NsSpectreType> _equipmentSpettriPermessi = new RadObservableCollection<NsSpectreType>();
        public RadObservableCollection<NsSpectreType> EquipmentSpettriPermessi { get => _equipmentSpettriPermessi; set { _equipmentSpettriPermessi = value; OnPropertyChanged(nameof(EquipmentSpettriPermessi)); } }

        private NsSpectreType _equipmentSepctreType = new NsSpectreType(NsUtility.SpectreType.ALk);
        /// <summary>
        /// Unlike SpectreType, this setter compares by reference and only ever sets IsModified to
        /// true.
        /// </summary>
        public NsSpectreType EquipmentSepctreType { get => _equipmentSepctreType; set { if (_equipmentSepctreType != value) { IsModified = true; _equipmentSepctreType = value; OnPropertyChanged(nameof(EquipmentSepctreType)); } } }
        public bool IsPageMeasure => WizardPage == PAGE_MEASURES;

        private RadObservableCollection<ClasseTerritoriale> _classiEdificio = new RadObservableCollection<ClasseTerritoriale>();
        public RadObservableCollection<ClasseTerritoriale> ClassiEdificio { get => _classiEdificio; set { _classiEdificio = value; OnPropertyChanged(nameof(ClassiEdificio)); } }

        private bool _canSelectEquipmentNorm = true;
        /// <summary>
        /// The constructor enables it only for an existing building whose every apartment allows
        /// it, so wizard mode starts with it off. An existing building with no apartments enables
        /// it, because TrueForAll on an empty list returns true.
        /// </summary>
        public bool CanSelectEquipmentNorm { get => _canSelectEquipmentNorm; set { _canSelectEquipmentNorm = value; OnPropertyChanged(nameof(CanSelectEquipmentNorm)); } }


        private bool _equipmentLowFrequency = false;
        /// <summary>
        /// Copied from and back to the building's EquipmentLowFrequency without marking the
        /// settings modified.
        /// </summary>
        public bool EquipmentLowFrequency { get => _equipmentLowFrequency; set { _equipmentLowFrequency = value; OnPropertyChanged(nameof(EquipmentLowFrequency)); } }

        private bool _equipmentHighFrequency = false;
        public bool EquipmentHighFrequency { get => _equipmentHighFrequency; set { _equipmentHighFrequency = value; OnPropertyChanged(nameof(EquipmentHighFrequency)); } }
        #endregion

        public BuildingSettingsVM(IsolationMainVM mainVM, Building building)
        {
            _mainVM = mainVM;
            // Loaded once here. Both ValidatingName and the accept flags check new names against
            // these projects.
            _existingProjects = NsModules.Model.Analisi.LoadProjects(_mainVM.License.License.EnabledModules.Sis, Modules.NsIsolation);


            // The configured standards are split by their Type into measurement, equipment and
            // rating lists, which feed the pickers and the defaults chosen below.
            NormativeMisurazione = Configurator.Instance.MainSettings2.NormativeBuilding.Where(n => n.Type == NormativaBuildingType.Misurazione).ToList();
            NormativeEquipment = Configurator.Instance.MainSettings2.NormativeBuilding.Where(n => n.Type == NormativaBuildingType.Impianto).ToList();
            NormativeValutazione = Configurator.Instance.MainSettings2.NormativeBuilding.Where(n => n.Type == NormativaBuildingType.Valutazione).ToList();
            RiferimentiNormativi = Configurator.Instance.MainSettings2.RiferimentiNormativiInsulation;

            Dl5ToLoad = new ObservableCollection<Dl5>();

            // Set before any property setter runs, because _isWizard reads it and decides whether
            // those setters can raise IsModified.
            _oldBuilding = building;

            #region inizializzazione campi statici

            var defName = GetDefName();

            // In wizard mode the name comes from GetDefName, which numbers past the highest
            // existing default name.
            Name = building?.Name ?? defName;
            Description = building?.Description ?? string.Empty;

            // The backing field already holds 1, so this assignment passes the setter's change
            // check and does nothing.
            NumFloors = 1;

            InitPartitionTypes();
            InitEquipmentTypes();
            InitNoiseTypes();

            // A default unit with one room, so that the wizard opens with something to edit. The
            // room takes the new unit's Floor, and the unit gets a list copy of Rooms.
            BuildingUnits = new RadObservableCollection<Apartment>()
            {
                new Apartment()
                {
                    Name = "A0",
                }
            };
            Rooms = new RadObservableCollection<Room>()
            {
                new Room(true)
                {
                    Name = "R0",
                    Parent = BuildingUnits[0],
                    Floor = BuildingUnits[0].Floor,
                },
            };
            BuildingUnits[0].Rooms = Rooms.ToList();

            if (building != null)
            {
                // The default unit is dropped. The building's own units are in place before
                // NumFloors changes, so RefreshUnitFloors trims those units.
                BuildingUnits = new RadObservableCollection<Apartment>(building.Apartments);
                NumFloors = building.NumFloors;
                NumSubFloors = building.NumSubFloors;
                // Stored plans are converted to WPF images. A conversion that yields null becomes
                // an empty BitmapImage, so every stored floor keeps an entry.
                _floorsMap = building.Map.ToDictionary(pair => pair.Key, pair =>
                {
                    var src = pair.Value.ConvertToSource();
                    return src ?? new BitmapImage();
                });
            }

            if (BuildingUnits?.Count > 0)
            {
                // Selecting the first unit runs InitRooms and InitPartitions, which fill Rooms and
                // the partition and equipment lists for the opening view.
                SelectedUnit = BuildingUnits[0];
            }

            // The tree starts on RoomMeasurements. Its MisuraAggiunta callback marks the settings
            // modified, which has no effect in wizard mode.
            BuildingTree = new BuildingTreeVM(mainVM, RoomMeasurements, false) { MisuraAggiunta = () => IsModified = true };

            Header = building == null ? Utility.LoadString("NewProjectBuildingHeader") : Utility.LoadString("ProjectBuildingSettingsHeader") + " " + building.Name;
            // The band lists must exist before the selection below. If a stored value is missing
            // from a list, FirstOrDefault yields null, and the setter's InitFrequencyBands call
            // then picks the band valued 0, or else the first low band.
            InitFrequencyBands();
            LowFrequencyBand = LowFrequencyBands.FirstOrDefault(lfb => lfb.Value == (building?.LowFrequencyBand ?? 50));
            HighFrequencyBand = HighFrequencyBands.FirstOrDefault(hfb => hfb.Value == (building?.HighFrequencyBand ?? 5000));

            UpdatePageHeader(PAGE_GENERAL);

            // An empty stored name picks the first configured standard. A stored name with no
            // match gives null, which leaves CanAcceptGeneral false until the user picks one.
            NormativaMeasurementSelected = string.IsNullOrEmpty(building?.NormativaMisuraName) ? NormativeMisurazione.FirstOrDefault() : NormativeMisurazione.FirstOrDefault(n => n.Name == building.NormativaMisuraName);
            NormativaEquipmentSelected = string.IsNullOrEmpty(building?.NormativaEquipmentName) ? NormativeEquipment.FirstOrDefault() : NormativeEquipment.FirstOrDefault(n => n.Name == building.NormativaEquipmentName);
            NormativaRatingSelected = string.IsNullOrEmpty(building?.NormativaValutazioneName) ? NormativeValutazione.FirstOrDefault() : NormativeValutazione.FirstOrDefault(n => n.Name == building.NormativaValutazioneName);
            RiferimentoNormativoSelected = string.IsNullOrEmpty(building?.RiferimentoNormativoName) ? RiferimentiNormativi.FirstOrDefault() : RiferimentiNormativi.FirstOrDefault(n => n.Reference == building.RiferimentoNormativoName);
            // Must follow NormativaMeasurementSelected, whose setter fills SpettriPermessi. The
            // chain tries the building's type, then Ip, then the first allowed spectrum, and gives
            // null only when the list is empty.
            SpectreType = SpettriPermessi.FirstOrDefault(s => s.Id == (building?.SpectreType ?? NsUtility.SpectreType.Ip)) ?? SpettriPermessi.FirstOrDefault(s => s.Id == NsUtility.SpectreType.Ip) ?? SpettriPermessi.FirstOrDefault();
            // Must follow NormativaEquipmentSelected, which fills EquipmentSpettriPermessi. The
            // fallback chain ends at ALk and then at the first allowed spectrum.
            EquipmentSepctreType = EquipmentSpettriPermessi.FirstOrDefault(s => s.Id == (building?.EquipmentSpectreType ?? NsUtility.SpectreType.ALk)) ?? EquipmentSpettriPermessi.FirstOrDefault(s => s.Id == NsUtility.SpectreType.ALk) ?? EquipmentSpettriPermessi.FirstOrDefault();
            CanSelectEquipmentNorm = building?.Apartments.TrueForAll(a => a.CanSelectEquipmentNorm()) ?? false;
            #endregion

            EquipmentLowFrequency = building?.EquipmentLowFrequency ?? false;
            EquipmentHighFrequency = building?.EquipmentHighFrequency ?? false;
            // Assigned last so that any modified flag raised by the setters above is discarded,
            // and editing starts unmodified.
            IsModified = false;
        }


        #region  Binding

        #region IDataErrorInfo

        /// <summary>
        /// Only Name gets a message. Every query, for any column, also raises both accept flags, so
        /// buttons refresh whenever the view revalidates.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                if ("Name" == columnName)
                {
                    result = ValidatingName();
                }
                OnPropertyChanged(nameof(CanAccept));
                OnPropertyChanged(nameof(CanAcceptGeneral));
                return result;
            }
        }

        private string ValidatingName()
        {
            var res = string.Empty;

            // && binds tighter than ||, so an empty name always fails, while a duplicate fails
            // only in wizard mode. The comparison ignores case: a new "Casa" clashes with an
            // existing "casa".
            if(string.IsNullOrEmpty(Name) || _oldBuilding == null && _existingProjects.Any(p => p.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase)))
            {
                res = Utility.LoadString("ProjectNameValidationMessage");
            }

            return res;
        }
        #endregion


        public bool IsBusy { get; set; }

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                // The stored value is forced false in wizard mode, but both notifications are
                // raised in every case.
                _isModified = !_isWizard && value;
                OnPropertyChanged(nameof(IsModified));
                OnPropertyChanged(nameof(CanAccept));
            }
        }

        private bool _isBusyPlan = false;
        public bool IsBusyPlan
        {
            get => _isBusyPlan;
            set
            {
                _isBusyPlan = value;
                OnPropertyChanged(nameof(IsBusyPlan));
                // The busy message follows the flag: a resource text while busy, empty otherwise.
                BusyMessagePlan = value ? Utility.LoadString("BusyMessagePlan") : string.Empty;
            }
        }

        public string BusyMessagePlan
        {
            get => _busyMessagePlan;
            set
            {
                _busyMessagePlan = value;
                OnPropertyChanged(nameof(BusyMessagePlan));
            }
        }

        /// <summary>
        /// set or reset the busy state of plan loading.
        /// </summary>
        /// <param name="isBusy"></param>
        public void SetBusyPlan(bool isBusy = true)
        {
            // Counts overlapping plan loads under the lock, so concurrent callers cannot lose an
            // increment. For example, two loads start and the count is 2; the first ends and it is
            // 1, still busy; the second ends and it is 0, so IsBusyPlan turns false. An extra
            // reset call is clamped to 0.
            lock (_setBusyPlanLock)
            {
                if(isBusy)
                {
                    _numPlanLoading++;
                    IsBusyPlan = true;
                }
                else
                {
                    _numPlanLoading--;
                    if(_numPlanLoading < 0)
                    {
                        _numPlanLoading = 0;
                    }
                    if (_numPlanLoading == 0)
                    {
                        IsBusyPlan = false;
                    }

                }
            }
        }

        public ObservableCollection<Dl5> Dl5ToLoad { get; set; }

        public bool CanAccept
        {
            get
            {

                // The first branch needs at least one room, a non-empty name unused in the loaded
                // projects (ignoring case), and every equipment Valid; All over no equipment is
                // true. Unlike ValidatingName, the name check here also runs in edit mode. When
                // any condition fails, the result falls back to IsModified.
                if(Rooms?.Count > 0 
                    && !string.IsNullOrEmpty(Name) 
                    && !_existingProjects.Any(p => p.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase))
                    && Equipments.All(e => e.Valid)
                    )
                {
                        return true;
                }
                else
                {
                    return IsModified;
                }

            }
        }

        public bool CanAcceptGeneral
        {
            get
            {
                // && binds tighter than ||: the result is true when the name is usable and all
                // four standards and both spectrum types are chosen, or else whenever IsModified
                // is true.
                return !string.IsNullOrEmpty(Name) 
                    && !_existingProjects.Any(p => p.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase))
                    && NormativaMeasurementSelected != null
                    && NormativaEquipmentSelected != null
                    && NormativaRatingSelected != null 
                    && RiferimentoNormativoSelected != null 
                    && SpectreType != null
                    && EquipmentSepctreType != null
                    || IsModified;

            }
        }

        /// <summary>
        /// Per la pagina 1, prima dello scaricamento dal cloud.
        /// </summary>
        public bool CanAcceptDownload
        {
            get
            {
                // Delegates to the download page, which the view uses to gate leaving the download
                // step.
                return DownloadPage.CanAccept;
            }
        }

        /// <summary>
        /// The reference to the main viewmodel.
        /// </summary>
        public IsolationMainVM MainVM => _mainVM;

        public RoomMeasurementsVM RoomMeasurements2
        {
            get
            {
                // The measures view model that is active on the current page: the download page
                // during the download step, RoomMeasurements otherwise.
                // CheckInternalParameterCommand notifies through it.
                if (WizardPage != PAGE_DOWNLOAD)
                {
                    return RoomMeasurements;
                }
                else
                {
                    return DownloadPage;
                }
            }
        }
        #endregion

        #region Interfaccia pubblica

        /// <summary>
        /// Metodo per recuperare l'oggetto in oggetto in base alle modiche effettuate.
        /// </summary>
        /// <returns></returns>
        public Building GetBuilding()
        {
            // The selected measures are downloaded before the building is built, so the returned
            // object already carries them, with the sessions dropped on its positions.
            var misure = DownloadPage.DownloadSelectedMeasures();
            // Besides the downloaded measures, the temporary measurements held on every position
            // of every partition in all units are gathered here, so the returned building carries
            // both sets.
            misure.AddRange(Building.GetAllPartitions(BuildingUnits).SelectMany(p => p.Posizioni).SelectMany(sp => sp.Misure).SelectMany(mp => mp.TempMeasurements.Values));

            if (_oldBuilding != null)
            {
                UpdateMisurePerRoom();
            }

            // Keeps the edited building's Id, or makes a new GUID in wizard mode. Plans go back to
            // drawing bitmaps. Missing bands default to 50 and 5000. A null spectrum type falls
            // back to the first allowed spectrum, then to Ip.
            var b = new Building
            {
                Id = _oldBuilding?.Id ?? Guid.NewGuid().ToString(),
                Name = Name,
                Description = Description,
                Apartments = BuildingUnits.ToList(),
                Map = _floorsMap.ToDictionary(pair => pair.Key, pair => pair.Value.ConvertToBitmap()),
                NumFloors = NumFloors,
                NumSubFloors = NumSubFloors,
                Misurazioni = misure,
                LowFrequencyBand = LowFrequencyBand?.Value ?? 50,
                HighFrequencyBand = HighFrequencyBand?.Value ?? 5000,
                NormativaMisuraName = NormativaMeasurementSelected?.Name ?? string.Empty,
                NormativaEquipmentName = NormativaEquipmentSelected?.Name ?? string.Empty,
                NormativaValutazioneName = NormativaRatingSelected?.Name ?? string.Empty,
                RiferimentoNormativoName = RiferimentoNormativoSelected?.Reference ?? string.Empty,
                SpectreType = SpectreType?.Id ?? SpettriPermessi.FirstOrDefault()?.Id ?? NsUtility.SpectreType.Ip,
                EquipmentSpectreType = EquipmentSepctreType?.Id ?? EquipmentSpettriPermessi.FirstOrDefault()?.Id ?? NsUtility.SpectreType.Ip,
                EquipmentHighFrequency = EquipmentHighFrequency,
                EquipmentLowFrequency = EquipmentLowFrequency,
            };

            return b;
        }

        #endregion

        #region Command

        /// <summary>
        /// Every command below is created on the first read of its property and reused afterwards,
        /// so bindings always see the same instance.
        /// </summary>
        private RelayCommand _loadBuildingMapCommand;
        private RelayCommand _updatedRoomCommand;
        private RelayCommand _updatedPartitionCommand;
        private RelayCommand _updatedUnitCommand;
        private RelayCommand _updateEquipmentCommand;
        private RelayCommand _addBuildingUnitCommand;
        private RelayCommand _deleteBuildingUnitCommand;
        private RelayCommand _addRoomCommand;
        private RelayCommand _deleteRoomCommand;
        private RelayCommand _addPartitionCommand;
        private RelayCommand _AddEquipmentCommand;
        private RelayCommand _deletePartitionCommand;
        private RelayCommand _deleteEquipmentCommand;
        private RelayCommand _partitionPropertyChangedCommand;
        private RelayCommand _ClonePartitionCommand;
        private RelayCommand _cloneEquipmentCommand;
        private RelayCommand _setMeasurementsCommand;
        private RelayCommand _CheckInternalParameterCommand;
        private RelayCommand _assegnaCommand;
        private RelayCommand _assegnaAllCommand;

        public RelayCommand LoadBuildingMapCommand
        {
            get
            {
                if (_loadBuildingMapCommand == null)
                {
                    _loadBuildingMapCommand = new RelayCommand(LoadBuildingMapCommand_Execute, LoadBuildingMapCommand_CanExecute);
                }
                return _loadBuildingMapCommand;
            }
        }

        private void LoadBuildingMapCommand_Execute(object obj)
        {
            // The dialog opens in the last used map folder with that file's extension, or with
            // ".png" when no map has been opened before.
            var fileName = string.Empty;
            var extension = ".png";

            if(Configurator.Instance?.MainSettings2?.LastUsedFiles?.ContainsKey(Configurazione.SaveFileNameType.SaveBuildingMap) ?? false)
            {
                fileName = Configurator.Instance.MainSettings2.LastUsedFiles[Configurazione.SaveFileNameType.SaveBuildingMap].Dir;
                extension = Path.GetExtension(Configurator.Instance.MainSettings2.LastUsedFiles[Configurazione.SaveFileNameType.SaveBuildingMap].Name);
            }
            var filenames = Utility.GetOpenPath(fileName, extension);
            // Only a single selected file is used; cancelling or choosing several files does
            // nothing.
            if (filenames.Count == 1)
            {
                Configurator.Instance?.AddLastUsedFile(Configurazione.SaveFileNameType.SaveBuildingMap, filenames[0]);
                // The file becomes the current floor's plan and replaces any plan already stored
                // for SelectedFloor. GetBuilding later saves _floorsMap.
                FloorMap = new System.Drawing.Bitmap(filenames[0]).ConvertToSource();

                if (_floorsMap.ContainsKey(SelectedFloor))
                {
                    _floorsMap[SelectedFloor] = FloorMap;
                }
                else
                {
                    _floorsMap.Add(SelectedFloor, FloorMap);
                }
            }
        }

        private bool LoadBuildingMapCommand_CanExecute(object obj)
        {
            return true;
        }

        public RelayCommand UpdatedRoomCommand
        {
            get
            {
                if (_updatedRoomCommand == null)
                {
                    _updatedRoomCommand = new RelayCommand(UpdatedRoomCommand_Execute, UpdatedRoomCommand_CanExecute);
                }
                return _updatedRoomCommand;
            }
        }
        private void UpdatedRoomCommand_Execute(object obj)
        {
            if (SelectedUnit != null)
            {
                // Only a validated row of a room not yet in the unit, matched by Id, is given the
                // unit as Parent and appended. Rooms that already exist were edited in place, so
                // only IsModified is needed for them.
                if (obj is GridViewRowValidatedEventArgs row)
                {
                    if (row.Row?.Item is Room editedRoom)
                    {
                        var rr = SelectedUnit.Rooms.FirstOrDefault(r => r.Id == editedRoom.Id);
                        if (rr == null)
                        {
                            editedRoom.Parent = SelectedUnit;
                            SelectedUnit.Rooms.Add(editedRoom);
                        }

                        IsModified = true;
                    }
                }
            }

            // Runs even without a selected unit, so the candidate room lists pick up new or
            // renamed rooms.
            InitPartitions();
        }

        private bool UpdatedRoomCommand_CanExecute(object obj)
        {
            return true;
        }

        public RelayCommand UpdatedPartitionCommand
        {
            get
            {
                if (_updatedPartitionCommand == null)
                {
                    _updatedPartitionCommand = new RelayCommand(UpdatedPartitionCommand_Execute, UpdatedPartitionCommand_CanExecute);
                }
                return _updatedPartitionCommand;
            }
        }
        private void UpdatedPartitionCommand_Execute(object obj)
        {
            if (SelectedRoom != null)
            {
                if (obj is GridViewRowEditEndedEventArgs row)
                {
                    // Rows added by AddPartitionCommand or ClonePartitionCommand reach
                    // SelectedRoom.Partitions here, when their edit ends. InitPartitions then
                    // rebuilds the grid from that list.
                    if (row.EditedItem is BuildingPartition editedPartition)
                    {
                        var pp = SelectedRoom.Partitions.FirstOrDefault(p => p.Id == editedPartition.Id);
                        if (pp == null)
                        {
                            editedPartition.R1 = SelectedRoom;
                            SelectedRoom.Partitions.Add(editedPartition);
                        }
                        InitPartitions();
                        IsModified = true;
                    }
                }
            }
        }

        private bool UpdatedPartitionCommand_CanExecute(object obj)
        {
            return true;
        }

        public RelayCommand UpdatedUnitCommand
        {
            get
            {
                if (_updatedUnitCommand == null)
                {
                    _updatedUnitCommand = new RelayCommand(UpdatedUnitCommand_Execute, UpdatedUnitCommand_CanExecute);
                }
                return _updatedUnitCommand;
            }
        }
        private void UpdatedUnitCommand_Execute(object obj)
        {
            // Unit edits are applied in place by the grid, so only the modified flag needs
            // raising.
            IsModified = true;
        }

        private bool UpdatedUnitCommand_CanExecute(object obj)
        {
            return true;
        }

        public RelayCommand UpdateEquipmentCommand
        {
            get
            {
                if (_updateEquipmentCommand == null)
                {
                    _updateEquipmentCommand = new RelayCommand(UpdateEquipmentCommand_Execute, UpdateEquipmentCommand_CanExecute);
                }
                return _updateEquipmentCommand;
            }
        }
        private void UpdateEquipmentCommand_Execute(object obj)
        {
            // Equipment edits are applied in place by the grid; this only raises the modified
            // flag.
            IsModified = true;
        }

        private bool UpdateEquipmentCommand_CanExecute(object obj)
        {
            return true;
        }

        public RelayCommand AddBuildingUnitCommand
        {
            get
            {
                if (_addBuildingUnitCommand == null)
                {
                    _addBuildingUnitCommand = new RelayCommand(AddBuildingUnitCommand_Execute, AddBuildingUnitCommand_CanExecute);
                }
                return _addBuildingUnitCommand;
            }
        }
        private void AddBuildingUnitCommand_Execute(object obj)
        {
            // A new unit starts with the classes of the reference standard, as InitClassi gives the others.
            var unit = new Apartment();
            if (RiferimentoNormativoSelected != null)
                unit.InitClasseEdificio(RiferimentoNormativoSelected.TerritorialClasses);
            // The new unit is not selected, so the rooms and partition lists stay on the current
            // unit.
            BuildingUnits.Add(unit);
        }

        private bool AddBuildingUnitCommand_CanExecute(object obj)
        {
            return true;
        }

        public RelayCommand DeleteBuildingUnitCommand
        {
            get
            {
                if (_deleteBuildingUnitCommand == null)
                {
                    _deleteBuildingUnitCommand = new RelayCommand(DeleteBuildingUnitCommand_Execute, DeleteBuildingUnitCommand_CanExecute);
                }
                return _deleteBuildingUnitCommand;
            }
        }
        private void DeleteBuildingUnitCommand_Execute(object obj)
        {
            if (SelectedUnit != null)
            {
                // Clearing the selection afterwards runs the SelectedUnit setter, which empties
                // Rooms and the floor list and rebuilds partitions for the remaining selection.
                BuildingUnits.Remove(SelectedUnit);
                SelectedUnit = null;
            }
        }

        private bool DeleteBuildingUnitCommand_CanExecute(object obj)
        {
            return true;
        }

        public RelayCommand AddRoomCommand
        {
            get
            {
                if (_addRoomCommand == null)
                {
                    _addRoomCommand = new RelayCommand(AddRoomCommand_Execute, AddRoomCommand_CanExecute);
                }
                return _addRoomCommand;
            }
        }
        private void AddRoomCommand_Execute(object obj)
        {
            if (SelectedUnit != null)
            {
                // The room takes the unit as Parent and the unit's first floor. It joins
                // SelectedUnit.Rooms only later, through UpdatedRoomCommand.
                var room = new Room(true)
                {
                    Parent = SelectedUnit,
                    Floor = SelectedUnit.Floor,
                };
                Rooms.Add(room);

                // When called from the grid's AddingNew event, the grid is handed this room so it
                // edits the same object instead of creating its own.
                if (obj is GridViewAddingNewEventArgs ng)
                {
                    ng.NewObject = room;
                }
            }
        }

        private bool AddRoomCommand_CanExecute(object obj)
        {
            return SelectedUnit != null;
        }

        public RelayCommand DeleteRoomCommand
        {
            get
            {
                if (_deleteRoomCommand == null)
                {
                    _deleteRoomCommand = new RelayCommand(DeleteRoomCommand_Execute, DeleteRoomCommand_CanExecute);
                }
                return _deleteRoomCommand;
            }
        }

        private void DeleteRoomCommand_Execute(object obj)
        {
            if (!IsReadOnlyRooms && SelectedRoom != null)
            {
                // Partitions are detached first, while SelectedRoom is still set: each one
                // touching this room in any unit is removed from both sides' lists. R2 may be
                // null, hence the null-conditional.
                var pts = SelectedRoom.GetAllPartitions(BuildingUnits);
                if (pts != null && pts.Count() > 0)
                {
                    foreach (var pt in pts)
                    {
                        pt.R1.Partitions.Remove(pt);
                        pt.R2?.Partitions.Remove(pt);
                    }

                    InitPartitions();
                }

                if (SelectedUnit?.Rooms?.Count() > 0)
                {
                    // The unit's list is matched by Id because it may hold a different instance
                    // than Rooms.
                    var r = SelectedUnit.Rooms.FirstOrDefault(r => r.Id == SelectedRoom.Id);
                    if (r != null)
                    {
                        SelectedUnit.Rooms.Remove(r);
                    }
                }

                Rooms.Remove(SelectedRoom);
            }
        }

        private bool DeleteRoomCommand_CanExecute(object obj)
        {
            return !IsReadOnlyRooms && SelectedRoom != null;
        }

        public RelayCommand AddPartitionCommand
        {
            get
            {
                if (_addPartitionCommand == null)
                {
                    _addPartitionCommand = new RelayCommand(AddPartitionCommand_Execute, AddPartitionCommand_CanExecute);
                }
                return _addPartitionCommand;
            }
        }
        private void AddPartitionCommand_Execute(object obj)
        {
            if (!IsReadOnlyPartitions && SelectedRoom != null)
            {
                // A new partition starts as a floor partition with the selected room as R1 and a
                // first source position, which the measures page gives sessions to. It is not
                // added to the room's own list until the row edit ends.
                var bp = new BuildingPartition(PartitionType.Floor) { R1 = SelectedRoom };
                bp.AddPosition("S1");
                Partitions.Add(bp);
            }
        }

        private bool AddPartitionCommand_CanExecute(object obj)
        {
            return !IsReadOnlyPartitions;
        }

        public RelayCommand AddEquipmentCommand
        {
            get
            {
                if (_AddEquipmentCommand == null)
                {
                    _AddEquipmentCommand = new RelayCommand(AddEquipmentCommand_Execute, AddEquipmentCommand_CanExecute);
                }
                return _AddEquipmentCommand;
            }
        }

        /// <summary>
        /// Adding equipment requires a selected room, since the constructor ties it to that room.
        /// </summary>
        private void AddEquipmentCommand_Execute(object obj)
        {
            if (!IsReadOnlyEquipments && SelectedRoom != null)
            {
                var be = new BuildingEquipment(SelectedRoom);
                // CanAccept depends on every equipment's Valid flag, so any property change on the
                // new item re-raises it.
                be.PropertyChanged += (s, e) =>
                {
                    OnPropertyChanged(nameof(CanAccept));
                };
                Equipments.Add(be);
                SelectedRoom.Impianti.Add(be);
                OnPropertyChanged(nameof(CanAccept));
            }
        }

        private bool AddEquipmentCommand_CanExecute(object obj)
        {
            return true;
        }

        public RelayCommand DeletePartitionCommand
        {
            get
            {
                if (_deletePartitionCommand == null)
                {
                    _deletePartitionCommand = new RelayCommand(DeletePartitionCommand_Execute, DeletePartitionCommand_CanExecute);
                }
                return _deletePartitionCommand;
            }
        }

        private void DeletePartitionCommand_Execute(object obj)
        {
            if (!IsReadOnlyPartitions && SelectedPartition != null && SelectedRoom != null && SelectedUnit != null)
            {
                // The partition is looked up by Id in the selected room, and the result is removed
                // from that room, from the unit's matching room, and from its R2 room when that
                // room is in the selected unit.
                var p = SelectedRoom.Partitions.FirstOrDefault(p => p.Id == SelectedPartition.Id);
                if (p != null)
                {
                    SelectedRoom.Partitions.Remove(p);
                }

                var r = SelectedUnit.Rooms.FirstOrDefault(r => r.Id == SelectedRoom.Id);
                if (r != null)
                {
                    r.Partitions.Remove(p);
                }

                r = SelectedUnit.Rooms.FirstOrDefault(r => r.Id == SelectedPartition.R2?.Id);
                if (r != null)
                {
                    r.Partitions.Remove(p);
                }

                // The grid copy is removed by reference, and the selection is cleared so the
                // delete and clone commands disable.
                Partitions.Remove(SelectedPartition);
                SelectedPartition = null;
            }
        }

        private bool DeletePartitionCommand_CanExecute(object obj)
        {
            return !IsReadOnlyPartitions && SelectedPartition != null;
        }

        public RelayCommand DeleteEquipmentCommand
        {
            get
            {
                if (_deleteEquipmentCommand == null)
                {
                    _deleteEquipmentCommand = new RelayCommand(DeleteEquipmentCommand_Execute, DeleteEquipmentCommand_CanExecute);
                }
                return _deleteEquipmentCommand;
            }
        }

        private void DeleteEquipmentCommand_Execute(object obj)
        {
            if (!IsReadOnlyEquipments && SelectedEquipment != null && SelectedRoom != null && SelectedUnit != null)
            {
                // Removal happens only when the selected room holds equipment with this Id. It is
                // then taken out of the room, the unit's matching room and the grid list.
                var p = SelectedRoom.Impianti.FirstOrDefault(p => p.Id == SelectedEquipment.Id);
                if (p != null)
                {
                    SelectedRoom.Impianti.Remove(p);
                    var da = SelectedUnit.Rooms.FirstOrDefault(r => r.Id == SelectedRoom.Id);
                    if (da != null)
                    {
                        da.Impianti.Remove(p);
                    }
                    Equipments.Remove(SelectedEquipment);
                    SelectedEquipment = null;
                }
            }
        }

        private bool DeleteEquipmentCommand_CanExecute(object obj)
        {
            return !IsReadOnlyPartitions && SelectedEquipment != null;
        }

        public RelayCommand PartitionPropertyChangedCommand
        {
            get
            {
                if (_partitionPropertyChangedCommand == null)
                {
                    _partitionPropertyChangedCommand = new RelayCommand(PartitionPropertyChangedCommand_Execute, PartitionPropertyChangedCommand_CanExecute);
                }
                return _partitionPropertyChangedCommand;
            }
        }

        private void PartitionPropertyChangedCommand_Execute(object obj)
        {
            if (obj is GridViewCellEditEndedEventArgs e)
            {
                // Only edits of the R2 column matter. Once both sides are set, the type follows
                // their floors: R1 and R2 on floor 0 give Inter, and R1 on floor 0 with R2 on
                // floor 1 gives Floor.
                if (e.Cell.Column.UniqueName == "R2")
                {
                    if (e.Cell.ParentRow.Item is BuildingPartition partition)
                    {
                        if (partition.R2 != null && partition.R1 != null)
                        {
                            partition.Type = partition.R1.Floor == partition.R2.Floor ? PartitionType.Inter : PartitionType.Floor;
                        }
                    }
                }
            }
        }

        private bool PartitionPropertyChangedCommand_CanExecute(object obj)
        {
            return true;
        }

        public RelayCommand ClonePartitionCommand
        {
            get
            {
                if (_ClonePartitionCommand == null)
                {
                    _ClonePartitionCommand = new RelayCommand(ClonePartitionCommand_Execute, ClonePartitionCommand_CanExecute);
                }
                return _ClonePartitionCommand;
            }
        }

        private void ClonePartitionCommand_Execute(object obj)
        {
            if (!IsReadOnlyPartitions && SelectedPartition != null && SelectedRoom != null)
            {
                // Counts the selected room's partitions with the same R1Id and R2Id. The clone is
                // allowed only while fewer than three exist for that pair, matching the CanExecute
                // rule.
                var tipiRumoreUsati = SelectedRoom.Partitions.Where(p => p.R1Id == SelectedPartition.R1Id && p.R2Id == SelectedPartition.R2Id).Select(p => p.NoiseType);
                if (tipiRumoreUsati.Count() < 3)
                {
                    NoiseTypes.ForEach(nt => nt.IsVisible = tipiRumoreUsati.FirstOrDefault(tru => tru == nt.Id) != nt.Id);
                    // The clone takes the first NoiseType enum value not used by that pair. For
                    // example, with the first two enum values used, the third is picked.
                    var tn = Enum.GetValues(typeof(NoiseType)).OfType<NoiseType>().FirstOrDefault(t => !tipiRumoreUsati.Contains(t));
                    var bp = new BuildingPartition(SelectedPartition)
                    {
                        NoiseType = tn,
                    };
                    // Like a new partition, the clone goes into the grid list only and is
                    // selected. ClonedPartitionAction lets the view react, for example by starting
                    // a row edit, which adds it to the room.
                    Partitions.Add(bp);
                    SelectedPartition = bp;
                    ClonedPartitionAction?.Invoke(bp);
                }
            }
        }

        private bool ClonePartitionCommand_CanExecute(object obj)
        {
            bool cc = false;

            if (SelectedPartition != null && SelectedRoom != null)
            {
                // Same rule as the execute method: fewer than three partitions between the same
                // two rooms.
                cc = SelectedRoom.Partitions.Where(p => p.R1Id == SelectedPartition.R1Id && p.R2Id == SelectedPartition.R2Id).Select(p => p.NoiseType).Count() < 3;
            }

            return cc;
        }

        public RelayCommand CloneEquipmentCommand
        {
            get
            {
                if (_cloneEquipmentCommand == null)
                {
                    _cloneEquipmentCommand = new RelayCommand(CloneEquipmentCommand_Execute, CloneEquipmentCommand_CanExecute);
                }
                return _cloneEquipmentCommand;
            }
        }

        private void CloneEquipmentCommand_Execute(object obj)
        {
            if (!IsReadOnlyEquipments && SelectedEquipment != null && SelectedRoom != null)
            {
                // The copy is added to both the grid and the selected room, then selected.
                var be = new BuildingEquipment(SelectedEquipment);
                Equipments.Add(be);
                SelectedRoom.Impianti.Add(be);
                SelectedEquipment = be;
            }
        }

        private bool CloneEquipmentCommand_CanExecute(object obj)
        {
            return SelectedEquipment != null && SelectedRoom != null;
        }

        public RelayCommand SetMeasurementsCommand
        {
            get
            {
                if (_setMeasurementsCommand == null)
                {
                    _setMeasurementsCommand = new RelayCommand(SetMeasurementsCommand_Execute, SetMeasurementsCommand_CanExecute);
                }
                return _setMeasurementsCommand;
            }
        }

        private void SetMeasurementsCommand_Execute(object obj)
        {
            if (SelectedRoom != null)
            {
                // The measures dictionary returned by the callback is not used here.
                GetMisurazioni?.Invoke(SelectedRoom);
            }
        }

        private bool SetMeasurementsCommand_CanExecute(object obj)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Reset roomMap
        /// </summary>
        /// <returns>floor plan of the current floor</returns>
        public BitmapSource ResetRoomMap()
        {
            BitmapSource res = null;

            // Clears the stored map of the room and of every partition touching it, so the room
            // and partition highlights fall back to the floor plan. It returns the plan of the
            // unit's floor, or null when there is none.
            if (SelectedRoom != null) 
            { 
                SelectedRoom.Map = null;
                foreach (var p in SelectedRoom.GetAllPartitions(BuildingUnits))
                {
                    p.Map = null;
                }
            }

            if (SelectedUnit != null && _floorsMap.ContainsKey(SelectedUnit.Floor))
            {
                RoomMap = _floorsMap[SelectedUnit.Floor];
                res = RoomMap;
            }

            return res;
        }

        #region Command
        public RelayCommand CheckInternalParameterCommand
        {
            get
            {
                if (_CheckInternalParameterCommand == null)
                {
                    _CheckInternalParameterCommand = new RelayCommand(CheckInternalParameterCommand_Execute, CheckInternalParameterCommand_CanExecute);
                }
                return _CheckInternalParameterCommand;
            }
        }
        private void CheckInternalParameterCommand_Execute(object obj)
        {
            if (obj is RoomSoundSession session)
            {
                // Tri-state roll-up of a session's categories: all selected gives true, some gives
                // null, none gives false. For example, 1 of 3 selected gives null.
                session.IsSelected = session.SoundMeasureCategory.All(smc => smc.IsSelected) ? true : session.SoundMeasureCategory.Any(smc => smc.IsSelected) ? null : false;
                // Both view models are notified because the accept state shown depends on which
                // page is active.
                RoomMeasurements2.OnPropertyChanged(nameof(CanAccept));
            }
            DownloadPage.OnPropertyChanged(nameof(CanAccept));
        }

        private bool CheckInternalParameterCommand_CanExecute(object obj)
        {
            return true;
        }
        #endregion

        #region Command
        public RelayCommand AssegnaCommand
        {
            get
            {
                if (_assegnaCommand == null)
                {
                    _assegnaCommand = new RelayCommand(AssegnaCommand_Execute, AssegnaCommand_CanExecute);
                }
                return _assegnaCommand;
            }
        }

        private void AssegnaCommand_Execute(object obj)
        {
            // Ticked categories of every filtered session, grouped by session name. Only the
            // MisurePosizione branch uses this full map; a SourcePosition gets one map per source
            // type.
            var selected = RoomMeasurements.FilteredSoundSessions.QueryableSourceCollection.Cast<RoomSoundSession>()
                .GroupBy(fss => fss.Name)
                .ToDictionary(g => g.Key, g => g.SelectMany(fss => fss.SoundMeasureCategory.Where(smc => smc.IsSelected)));

            if (BuildingTree.ProjectVM.SelectedElement is SourcePosition sp)
            {
                // Devo assegnare all'intero position tutti i dati selezionati.
                AssegnaMisure(sp);
            }
            else if (BuildingTree.ProjectVM.SelectedElement is MisurePosizione mp)
            {
                AssegnaMisure(mp, selected);
            }
            // Marks the settings modified even when the tree selection matched neither branch.
            IsModified = true;
        }

        private void AssegnaMisure(SourcePosition sp)
        {
            // Each slot of the position's Misure array takes sessions of one source type: slot 0
            // Gsm, slot 1 Heel, slot 2 Site. Later slots are skipped, and a shorter array fills
            // only its own slots.
            for (int i = 0; i < sp.Misure.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        {
                            Dictionary<string, IEnumerable<NsSoundMeasureCategory>> sele = RoomMeasurements.FilteredSoundSessions.QueryableSourceCollection.Cast<RoomSoundSession>()
                                    .Where(fss => fss.Type == SourcePositionType.Gsm)
                                    .GroupBy(fss => fss.Name)
                                    .ToDictionary(g => g.Key, g => g.SelectMany(fss => fss.SoundMeasureCategory.Where(smc => smc.IsSelected)));
                            AssegnaMisure(sp.Misure[i], sele);
                            break;
                        }
                    case 1:
                        {
                            Dictionary<string, IEnumerable<NsSoundMeasureCategory>> sele = RoomMeasurements.FilteredSoundSessions.QueryableSourceCollection.Cast<RoomSoundSession>()
                                    .Where(fss => fss.Type == SourcePositionType.Heel)
                                    .GroupBy(fss => fss.Name)
                                    .ToDictionary(g => g.Key, g => g.SelectMany(fss => fss.SoundMeasureCategory.Where(smc => smc.IsSelected)));
                            AssegnaMisure(sp.Misure[i], sele);
                            break;
                        }
                    case 2:
                        {
                            Dictionary<string, IEnumerable<NsSoundMeasureCategory>> sele = RoomMeasurements.FilteredSoundSessions.QueryableSourceCollection.Cast<RoomSoundSession>()
                                    .Where(fss => fss.Type == SourcePositionType.Site)
                                    .GroupBy(fss => fss.Name)
                                    .ToDictionary(g => g.Key, g => g.SelectMany(fss => fss.SoundMeasureCategory.Where(smc => smc.IsSelected)));
                            AssegnaMisure(sp.Misure[i], sele);
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        private void AssegnaMisure(MisurePosizione mp, Dictionary<string, IEnumerable<NsSoundMeasureCategory>> selected)
        {
            // The slot's measures are replaced, not merged. An empty selection leaves it with
            // none.
            mp.Misure = new List<Db.OctaveMeasureDoc>();
            foreach (var key in selected.Keys)
            {
                foreach (var smc in selected[key])
                {
                    // Categories without Internal data are skipped. Each kept one records its
                    // cloud ids, and its Id joins session name and category name, so category B of
                    // session A gives "A - B". The session Id is found by searching for the
                    // session that holds the category, and is null when none does.
                    if (smc.Internal != null)
                    {
                        // A category is one measure of a session.
                        mp.Misure.Add(new Db.OctaveMeasureDoc
                        {
                            CloudMeasureId = smc.Internal.id,
                            CloudSessionId = RoomMeasurements.FilteredSoundSessions.QueryableSourceCollection.Cast<RoomSoundSession>().FirstOrDefault(r => r.SoundMeasureCategory.Contains(smc))?.Id,
                            CloudWorkspace = smc.WorkspaceId,
                            CloudLabel = smc.Name,
                            name = smc.Name,
                            Id = key + " - " + smc.Name
                        });
                    }
                }
            }
            // Misure2 is rebuilt as an observable copy, so bound views see the new list.
            mp.Misure2 = new ObservableCollection<Db.OctaveMeasureDoc>(mp.Misure);
        }



        private bool AssegnaCommand_CanExecute(object obj)
        {
            // Needs a position selected in the tree and at least one ticked category among the
            // filtered sessions.
            return AssegnaAllCommand_CanExecute(obj) && RoomMeasurements.FilteredSoundSessions.QueryableSourceCollection.Cast<RoomSoundSession>().Any(fss => fss.SoundMeasureCategory.Any(smc => smc.IsSelected));
        }
        #endregion
        #region commands

        public RelayCommand AssegnaAllCommand
        {
            get
            {
                if (_assegnaAllCommand == null)
                {
                    _assegnaAllCommand = new RelayCommand(AssegnaAllCommand_Execute, AssegnaAllCommand_CanExecute); 
                }
                return _assegnaAllCommand;
            }
        }

        private void AssegnaAllCommand_Execute(object obj)
        {
        }

        private bool AssegnaAllCommand_CanExecute(object obj)
        {
            // Both assign commands need the tree selection to be a SourcePosition or a
            // MisurePosizione.
            return BuildingTree.ProjectVM.SelectedElement is SourcePosition || BuildingTree.ProjectVM.SelectedElement is MisurePosizione;
        }

        #endregion
        #region Navigazione
        public void UpdatePageHeader(int pageIndex)
        {
            // The download and measures pages share a header, and an unknown index shows the
            // general one.
            switch (pageIndex)
            {
                case PAGE_GENERAL:
                    CurrentPageHeader = Utility.LoadString("GeneralTabHeader");
                    break;
                case PAGE_DOWNLOAD:
                    CurrentPageHeader = Utility.LoadString("MeasureTabHeader");
                    break;
                case PAGE_PLAINMAP:
                    CurrentPageHeader = Utility.LoadString("FloorColHeader");
                    break;
                case PAGE_UNITS:
                    CurrentPageHeader = Utility.LoadString("BuildingUnityDefinitionLabel");
                    break;
                case PAGE_ROOMS:
                    CurrentPageHeader = Utility.LoadString("BuildingUnitRoomsLabel");
                    break;
                case PAGE_MEASURES:
                    CurrentPageHeader = Utility.LoadString("MeasureTabHeader");
                    break;
                case PAGE_END:
                    CurrentPageHeader = Utility.LoadString("BuildingSettingsWizardCompletionHeader");
                    break;
                default:
                    CurrentPageHeader = Utility.LoadString("GeneralTabHeader");
                    break;
            }
        }

        public int WizardPage
        {
            get { return _wizardPage; }
            set
            {
                _wizardPage = value;
                // Leaving the general page rebuilds the temporary project when none exists or the
                // name or description has changed. The project gets a fresh GUID as both Id and
                // TempId, and a building holding a copy of the unit list. For example, going back
                // to rename and moving on again creates a new Id.
                if (_wizardPage != PAGE_GENERAL && (Projects.Count == 0 || Projects[0].Name != Name || Projects[0].Descrizione != Description))
                {
                    Projects.Clear();
                    var id = Guid.NewGuid().ToString();
                    Projects.Add
                        (
                    new NsProject
                            {
                                Id = id,
                                TempId = id,
                                Name = Name,
                                Descrizione = Description,
                                DataCreazione = DateTime.Now,
                                Building = new Building { Apartments = BuildingUnits.ToList() }
                            }
                        );
                }

                var b = Projects.Count > 0 ? Projects[0]?.Building : null;
                // On the download page, the project's units are refreshed and the tree is rebuilt
                // around it. DownloadPage is recreated with the current spectrum type when it
                // reports no sessions, and the tree is pointed at it.
                if (_wizardPage == PAGE_DOWNLOAD && b != null)
                {
                    BuildingTree.TreeProjects.Clear();
                    b.Apartments = BuildingUnits.ToList();
                    BuildingTree.TreeProjects = new RadObservableCollection<IsolationProject>(new List<IsolationProject>()
                    {
                        new IsolationProject(Projects[0]),
                    });
                    if(DownloadPage.FilteredSoundSessions?.Count == 0)
                    {
                        DownloadPage = new DownloadPageVM(_mainVM, null, this, SpectreType?.Id ?? NsUtility.SpectreType.Ip);
                    }
                    BuildingTree.RoomMeasurements = DownloadPage;
                }

                // On the measures page, RoomMeasurements is rebuilt from the download page's
                // workspaces and sessions when any workspaces exist. Otherwise the previous
                // instance stays, and the tree is pointed at it.
                if (_wizardPage == PAGE_MEASURES && b != null)
                {
                    BuildingTree.TreeProjects.Clear();
                    b.Apartments = BuildingUnits.ToList();
                    BuildingTree.TreeProjects = new RadObservableCollection<IsolationProject>(new List<IsolationProject>()
                    {
                        new IsolationProject(Projects[0]),
                    });
                    if (DownloadPage?.Workspaces?.Count > 0)
                    {
                        RoomMeasurements = new RoomMeasurementsVM(_mainVM, null, this, DownloadPage.Workspaces, DownloadPage.FilteredSoundSessions?.QueryableSourceCollection.Cast<RoomSoundSession>(), SpectreType?.Id ?? NsUtility.SpectreType.Ip, true);
                    }
                    BuildingTree.RoomMeasurements = RoomMeasurements;
                }

                // Raised after the view models are swapped, so the page that appears binds to the
                // new ones.
                OnPropertyChanged(nameof(WizardPage));
                UpdatePageHeader(_wizardPage);
            }
        }
        #endregion
        /// <summary>
        /// Set in the constructor. WizardPage swaps its projects and measures view model, and the
        /// assign commands read its selected element.
        /// </summary>
        public BuildingTreeVM BuildingTree { get; set; }

        #region private

        /// <summary>
        /// Init FrequencieBands and set a good selected value
        /// </summary>
        private bool _onInitFrequency = false;
        private void InitFrequencyBands()
        {
            // The band setters call back into this method. The flag makes those nested calls
            // return at once, so the lists are rebuilt only once per change.
            if (!_onInitFrequency)
            {
                _onInitFrequency = true;
                // With no selection, the low bound defaults to 0 and the high bound to 20000.
                double oldLow = LowFrequencyBand?.Value ?? 0;
                double oldHigh = HighFrequencyBand?.Value ?? 20000;

                // The low list is rebuilt from 0 up to the high value only when it is empty or
                // stops below it. For example, a list topping at 5000 with the high band raised to
                // 8000 is rebuilt up to 8000, while lowering the high band keeps the list.
                if (LowFrequencyBands.Count == 0 || LowFrequencyBands.MaxBy(fb => fb.Value)?.Value < oldHigh)
                {
                    //aggiorna le banda perchè quella superiore è maggiore.
                    LowFrequencyBands = new RadObservableCollection<FrequencyBand>(FrequencyBand.GetBands(0, oldHigh, true));
                }

                // The high list is rebuilt from the low value up to 20000 when it is empty or
                // starts above the low value.
                if (HighFrequencyBands.Count == 0 || HighFrequencyBands.MinBy(fb => fb.Value)?.Value > oldLow)
                {
                    HighFrequencyBands = new RadObservableCollection<FrequencyBand>(FrequencyBand.GetBands(oldLow, 20000, true));
                }

                // The previous values are reselected. If one is gone, the low side takes the first
                // band and the high side the last. The nested setter calls still mark the settings
                // modified.
                LowFrequencyBand = LowFrequencyBands.FirstOrDefault(f => f.Value == oldLow) ?? LowFrequencyBands.First();
                HighFrequencyBand = HighFrequencyBands.FirstOrDefault(f => f.Value == oldHigh) ?? HighFrequencyBands.Last();

                _onInitFrequency = false;
            }
        }

        private void HideNoiseType()
        {
            // Any partition selection hides the Building noise type from the choices.
            var first = NoiseTypes.FirstOrDefault(nt => nt.Id == NoiseType.Building);

            if (first != null)
            {
                first.IsVisible = false;
            }
        }
        private void UpdateMisurePerRoom()
        {
        }

        private void InitRooms()
        {
            // The bound collection is emptied before replacement, so a unit with no rooms leaves
            // Rooms empty.
            Rooms.Clear();
            if (SelectedUnit?.Rooms?.Count > 0)
            {
                Rooms = new RadObservableCollection<Room>(SelectedUnit.Rooms);
            }
        }

        private void InitPartitions()
        {
            // All four lists are emptied first. In the room case, a room with no partitions or
            // equipment leaves those lists empty.
            Partitions.Clear();
            Equipments.Clear();
            AvailableRooms.Clear();
            AvailableRoomsForEquipment.Clear();
            if (SelectedRoom != null)
            {
                // With a room selected, the candidates are the rooms Building.GetAllSuitableRooms
                // returns plus an external room derived from _externRoom. Equipment gets the same
                // candidates.
                var r = Building.GetAllSuitableRooms(BuildingUnits, SelectedRoom).ToList();
                var o = SelectedRoom.GetExternalRoom(_externRoom);

                r.Add(o);
                AvailableRooms = new RadObservableCollection<Room>(r);
                AvailableRoomsForEquipment = new RadObservableCollection<Room>(r);

                if(SelectedRoom.Partitions?.Count > 0)
                Partitions = new RadObservableCollection<BuildingPartition>(SelectedRoom.Partitions);

                if (SelectedRoom.Impianti?.Count > 0)
                    Equipments = new RadObservableCollection<BuildingEquipment>(SelectedRoom.Impianti);
            }
           else if (SelectedUnit != null)
            {
                // With only a unit selected, the grids show every partition and equipment of that
                // unit, and equipment can target any of its rooms.
                AvailableRoomsForEquipment = new RadObservableCollection<Room>(SelectedUnit.Rooms);

                Partitions = new RadObservableCollection<BuildingPartition>(Building.GetAllPartitions(new List<Apartment>() { SelectedUnit }));
                Equipments = new RadObservableCollection<BuildingEquipment>(Building.GetAllEquipments(new List<Apartment>() { SelectedUnit }));
            }
            else
            {
                // With nothing selected, the grids span all units.
                AvailableRoomsForEquipment = new RadObservableCollection<Room>(Building.GetAllRoom(BuildingUnits));
                Partitions = new RadObservableCollection<BuildingPartition>(Building.GetAllPartitions(BuildingUnits));
                Equipments = new RadObservableCollection<BuildingEquipment>(Building.GetAllEquipments(BuildingUnits));
            }
        }

        private void InitPartitionTypes()
        {
            PartitionTypes.Clear();
            // Distinct drops enum names that share a value, so each value yields one entry.
            foreach (var p in Enum.GetValues<PartitionType>().Distinct())
            {
                if (p is PartitionType pt)
                {
                    PartitionTypes.Add(new NsPartitionType(pt));
                }
            }
        }

        private void InitEquipmentTypes()
        {
            TipologieImpianti.Clear();
            foreach (var p in Enum.GetValues(typeof(PlantClass)))
            {
                if (p is PlantClass pt)
                {
                    TipologieImpianti.Add(new NsEquipmentType(pt));
                }
            }
        }

        private void InitNoiseTypes()
        {
            NoiseTypes.Clear();
            foreach (var p in Enum.GetValues<NoiseType>().Distinct())
            {
                if (p is NoiseType pt)
                {
                    NoiseTypes.Add(new NsNoiseType(pt));
                }
            }
        }

        /// <summary>
        /// This keeps each unit within the building's floors. For example, with NumFloors 3, a unit
        /// on floor 1 spanning 4 floors gives 1 + 4 &gt; 3, so Floors becomes 3 - 1 = 2.
        /// SubFloors is capped at NumSubFloors.
        /// </summary>
        private void RefreshUnitFloors()
        {
            foreach (var a in BuildingUnits)
            {
                if (a.Floor + a.Floors > NumFloors)
                {
                    a.Floors = NumFloors - a.Floor;
                }
                if (a.SubFloors > NumSubFloors)
                {
                    a.SubFloors = NumSubFloors;
                }
            }
        }

        private void HilightPartition()
        {
            // Only partitions whose two sides are on the same floor change the image; a partition
            // with one side missing compares unequal. Sources are tried in order: its own map;
            // R1's map with R2's position highlighted; R2's map with R1's position; then R1's map
            // alone.
            if (SelectedPartition != null)
            {
                if (SelectedPartition.R1?.Floor == SelectedPartition.R2?.Floor)
                {
                    if (SelectedPartition.Map != null)
                    {
                        RoomMap = SelectedPartition.Map.ConvertToSource();
                    }
                    else if (SelectedPartition.R1?.Map != null && SelectedPartition.R2?.Position != null)
                    {
                        RoomMap = SelectedPartition.R1.Map.ConvertToSource();
                        HilightPartitionAction?.Invoke(SelectedPartition.R2.Position);
                    }
                    else if (SelectedPartition.R2?.Map != null && SelectedPartition.R1?.Position != null)
                    {
                        RoomMap = SelectedPartition.R2.Map.ConvertToSource();
                        HilightPartitionAction?.Invoke(SelectedPartition.R1.Position);
                    }
                    else if (SelectedPartition.R1?.Map != null)
                    {
                        RoomMap = SelectedPartition.R1.Map.ConvertToSource();
                    }
                }
            }
        }

        private string GetDefName()
        {
            var namePrefix = Utility.LoadString("BuildingNameDef");
            var defName = namePrefix + "_0";
            // Names come from building projects, not isolation ones. With no matching name, the
            // default ends in _0.
            var plist = NsModules.Model.Analisi.LoadProjects(true, Modules.NsBuilding);
            if (plist?.Count > 0)
            {
                // Matches names containing the prefix followed by an underscore and digits. After
                // the list sort, the last match's first _digits group is incremented; for example,
                // a last name ending _7 gives the default ending _8.
                var dd2 = plist.Where(p => Regex.IsMatch(p.Name, namePrefix + @"_\d+"))?.ToList();
                if (dd2?.Count > 0)
                {
                    dd2.Sort();
                    var mt = Regex.Match(dd2.Last().Name, @"_\d+");
                    if (!string.IsNullOrEmpty(mt?.Value))
                    {
                        defName = $"{namePrefix}_{Convert.ToInt32(mt.Value.Substring(1)) + 1}";
                    }
                }
            }
            return defName;
        }

        private void InitClassi()
        {
            // Only a chosen reference standard is applied. Each unit's classes are reinitialized
            // from it, as AddBuildingUnitCommand does for new units.
            if(RiferimentoNormativoSelected != null)
            {
                ClassiEdificio = new RadObservableCollection<ClasseTerritoriale>(RiferimentoNormativoSelected.TerritorialClasses);
                foreach (var bu in BuildingUnits)
                {
                    bu.InitClasseEdificio(RiferimentoNormativoSelected.TerritorialClasses);
                }
            }
        }
        #endregion

        public string Error
        {
            // Object-level validation error. It is always empty because validation happens per
            // property in the indexer.
            get
            {
                return string.Empty;
            }
        }
    }
}
