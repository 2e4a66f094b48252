/*
 * Code-behind for a WPF control that edits the rooms and partitions of a building against a
 * floor-plan image, working with a BuildingSettingsVM data context. When that view model is
 * attached, the control hands it four delegates. With them the view model can ask the view to
 * highlight a room or partition on the plan, open the room measurements dialog, or start editing a
 * cloned partition. Highlighting converts the plan bitmap on the calling thread, colours the area
 * in a background task, then returns to the dispatcher to publish the result as RoomMap, with
 * SetBusyPlan around the work. Grid handlers pass new rows and cell edits to view model commands
 * and keep a partition's noise type and adjacent room R2 consistent with each other.
 */
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using MiriLia.NsModules.NsIsolation.View;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ResourceDictionaries.ViewModel;
using MiriLia.NsUtility;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace MiriLia.NsModules.NsIsolation.View;

/// <summary>
/// Logica di interazione per BuildingSettingsRoomControl.xaml
/// </summary>
public partial class BuildingSettingsRoomControl
{
    private BaseLogged _log = new BaseLogged();
    /// <summary>
    /// Registered under the name "Tipo" to match the CLR wrapper below; when nothing sets it, the
    /// value is "partitions".
    /// </summary>
    public static readonly DependencyProperty TypeProperty =
        DependencyProperty.Register("Tipo", typeof(string), typeof(BuildingSettingsRoomControl), 
            new PropertyMetadata("partitions"));

    /// <summary>
    /// Bindings, styles and XAML set the value through the dependency property system directly, so
    /// logic placed in these accessors would not run for them.
    /// </summary>
    public string Tipo
    {
        get => (string)GetValue(TypeProperty);
        set => SetValue(TypeProperty, value);
    }

    public BuildingSettingsRoomControl()
    {
        InitializeComponent();
        DataContextChanged += BuildingSettingsRoomControl_DataContextChanged;
        // Added as a routed handler on the grid so SelectionChanged events bubbling up from
        // editors inside cells reach OnSelectionChanged, which then filters them by
        // OriginalSource.
        Partitions.GridPartitions.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnSelectionChanged));
        Partitions.GridPartitions.CellEditEnded += GridPartitions_CellEditEnded;
    }

    private void HilightRoom(System.Drawing.Point? point)
    {
        // Does nothing for a null point, for one with either coordinate zero such as (0, 120) or
        // (35, 0), or when no plan image or selected room is available.
        if (point is { X: not 0, Y: not 0 })
            if (RoomPlan.Image?.Bitmap != null)
                if (DataContext is BuildingSettingsVM vm && vm.SelectedRoom != null)
                {
                    vm.ResetRoomMap();
                    // The id is captured now so the background lookup targets the room selected
                    // when the call was made, even if the selection changes while the task runs.
                    var idRoom = vm.SelectedRoom.Id;
                    // Converted before Task.Run so the background task works on bmp and does not
                    // read the RoomPlan image itself.
                    var bmp = MiriLia.NsModules.ResourceDictionaries.Utility.ConvertToBitmap(RoomPlan.Image.Bitmap);
                    if (bmp != null)
                    {
                        if (vm.SelectedRoom.Position != null)
                            Task.Run(() =>
                            {
                                // The busy flag is raised on the worker thread and lowered again
                                // either just below, when no position is found, or in the
                                // continuation.
                                vm.SetBusyPlan(true);
                                var room = vm.Rooms?.FirstOrDefault(r => r.Id == idRoom);
                                if (room?.Position != null)
                                    room.Map = RoomPlan.ColoraArea(vm.MainVM,
                                        bmp,
                                        room.Position.Value,
                                        ImageEditor.HILIGHTROOM_COLOR);
                                else
                                    vm.SetBusyPlan(false);
                                // A null result, when the id is no longer in Rooms, makes the
                                // continuation skip the dispatcher step.
                                return room;
                            }).ContinueWith(task =>
                            {
                                if (task.Result != null)
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        // RoomMap and the busy flag are updated on the UI thread
                                        // through the application dispatcher.
                                        vm.SetBusyPlan(false);
                                        if (!vm.IsBusy)
                                        {
                                            // SelectedRoom is read at this moment, not the
                                            // captured room. When a selected partition already has
                                            // a map, that map replaces the room map, so the
                                            // partition highlight wins.
                                            vm.RoomMap = Utility.ConvertToSource(vm.SelectedRoom.Map);
                                            if (vm.SelectedPartition != null && 
                                                vm.SelectedPartition.Map != null)
                                                vm.RoomMap = Utility.ConvertToSource(vm.SelectedPartition.Map);
                                        }
                                    });
                            });
                    }
            }
    }

    private void HilightPartition(System.Drawing.Point? point)
    {
        if (point is { X: not 0, Y: not 0 })
            if (RoomPlan.Image?.Bitmap != null)
                if (DataContext is BuildingSettingsVM vm && vm.SelectedPartition != null)
                {
                    // Same bitmap capture as in HilightRoom. Unlike the room case, ColoraArea here
                    // receives the point argument itself, and the result is stored on the
                    // partition found by the captured id.
                    var bmp = Utility.ConvertToBitmap(RoomPlan.Image.Bitmap);
                    var idPartition = vm.SelectedPartition.Id;
                    if (bmp != null)
                    {
                        Task.Run(() =>
                        {
                            vm.SetBusyPlan(true);
                            var partition = vm.Partitions?.FirstOrDefault(p => p.Id == idPartition);
                            if (partition != null)
                                partition.Map = RoomPlan.ColoraArea(vm.MainVM,
                                    bmp,
                                    point.Value,
                                    ImageEditor.HILIGHTPARTITION2_COLOR);
                            // Null when the partition id is no longer in Partitions, in which case
                            // the continuation only clears the busy flag.
                            return partition;
                        }).ContinueWith(task =>
                        {
                            vm.SetBusyPlan(false);
                            if (task.Result != null)
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    vm.SetBusyPlan(false);
                                    // The plan image changes only if the view model is no longer
                                    // busy and the partition selected now, which may differ from
                                    // the captured one, has a map.
                                    if (!vm.IsBusy)
                                        if (vm.SelectedPartition?.Map != null)
                                            vm.RoomMap = Utility.ConvertToSource(vm.SelectedPartition.Map);
                                });
                        });
                    }
                }
    }

    /// <summary>
    /// Shows RoomMeasurmentsView modally, owned by this control's window, and returns its
    /// measurements only on a true result. Cancelling, a data context that is not the view model,
    /// or a missing dialog view model all give an empty dictionary, never null.
    /// </summary>
    private Dictionary<string, Dictionary<string, Dl5>> GetMisurazioniDlg(Room room)
    {
        var dizMisur = new Dictionary<string, Dictionary<string, Dl5>>();
        if (DataContext is BuildingSettingsVM vm)
        {
            var dlgMisur = new RoomMeasurmentsView(vm.MainVM, room, vm);
            bool? result = dlgMisur.ShowDialog(Window.GetWindow(this), null);
            if (result == true && dlgMisur.ViewModel != null)
                dizMisur = dlgMisur.ViewModel.GetMisurazioni();
        }
        return dizMisur;
    }

    /// <summary>
    /// Moves the current cell to the partition's NoiseTypeColumn and opens its editor, so the
    /// clone's noise type can be picked straight away; if no column has that unique name, nothing
    /// happens.
    /// </summary>
    private void ClonedPartition(BuildingPartition partition)
    {
        foreach (var column in Partitions.GridPartitions.Columns)
            if (column.UniqueName == "NoiseTypeColumn")
            {
                Partitions.GridPartitions.CurrentCellInfo = new GridViewCellInfo(partition, column);
                Partitions.GridPartitions.BeginEdit();
            }
    }

    /// <summary>
    /// Each time a BuildingSettingsVM becomes the data context it is given these callbacks; any
    /// other data context leaves the earlier assignments in place.
    /// </summary>
    private void BuildingSettingsRoomControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is BuildingSettingsVM vm)
        {
            vm.HilightRoomAction = HilightRoom;
            vm.HilightPartitionAction = HilightPartition;
            vm.GetMisurazioni = GetMisurazioniDlg;
            vm.ClonedPartitionAction = ClonedPartition;
        }
    }

    private void GridRooms_AddingNewDataItem(object? sender, GridViewAddingNewEventArgs e)
    {
        if (DataContext is BuildingSettingsVM vm)
            if (vm.AddRoomCommand != null)
            {
                // The command receives the event args, and cancelling stops the grid from
                // inserting its own item as well.
                vm.AddRoomCommand.Execute(e);
                e.Cancel = true;
                // Scrolls to whatever e.NewObject holds after the command ran and, once the row is
                // realized, opens the editor of its first cell.
                GridRooms.ScrollIntoViewAsync(
                    e.NewObject,
                    f =>
                    {
                        if (f is GridViewRow row)
                            ((GridViewCell)row.Cells[0])?.BeginEdit();
                    });
            }
    }
    
    /// <summary>
    /// Passes the full edit-ended args to the view model, and only when that command exists.
    /// </summary>
    private void GridPartitions_CellEditEnded(object? sender, GridViewCellEditEndedEventArgs e)
    {
        if (DataContext is BuildingSettingsVM vm)
            if (vm.PartitionPropertyChangedCommand != null)
            {
                // The type of a partition follows its rooms' floors once R2 is edited.
                vm.PartitionPropertyChangedCommand.Execute(e);
            }
    }

    /// <summary>
    /// Reacts only to selection changes whose original source is a RadComboBox, in a grid whose
    /// selected item is a BuildingPartition. Row selection changes of the grid itself are ignored
    /// because their source is not a combo box. The two branches below keep NoiseType and R2 in
    /// step.
    /// </summary>
    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selectedComboBox = e.OriginalSource as RadComboBox;
        if (selectedComboBox != null)
        {
            var grid = sender as RadGridView;
            if (grid != null)
            {
                var selectedPartition = grid.SelectedItem as BuildingPartition;
                if (selectedPartition != null)
                {
                    // Cambio tipologia di parete
                    if (grid.CurrentColumn?.UniqueName == "NoiseTypeColumn")
                    {
                        if (selectedComboBox.SelectedItem is NsNoiseType selected)
                        {
                            var combo =
                                grid.Columns?.Where(o => o is GridViewComboBoxColumn)?.FirstOrDefault(c =>
                                    (c as GridViewComboBoxColumn)?.UniqueName == "R2");
                            if (combo is GridViewComboBoxColumn comboBoxColumn)
                            {
                                var rooms = comboBoxColumn.ItemsSource as IEnumerable<Room>;
                                if (rooms != null)
                                {
                                    // If R2 is the external room and a non-ground type is picked,
                                    // R2 becomes a fresh empty Room; any other R2 is kept as it
                                    // is.
                                    var emptyRoomSeletected = selectedPartition.R2?.Id == Room.ID_EXTERN_ROOM
                                        ? new Room()
                                        : selectedPartition.R2;
                                    // Ground transmission forces R2 to the external room taken
                                    // from the R2 column's items, or to an empty Room if the list
                                    // lacks it. Nothing changes if the R2 column is missing or its
                                    // ItemsSource is not a Room sequence.
                                    if (selected.Id == NoiseType.TransmissionGround)
                                        emptyRoomSeletected = rooms.FirstOrDefault(r => r.Id == Room.ID_EXTERN_ROOM) ??
                                                              new Room();
                                    selectedPartition.R2 = emptyRoomSeletected;
                                }
                            }
                        }
                    }
                    // Cambio stanza adiacente
                    if (grid.CurrentColumn?.UniqueName == "R2")
                        if (selectedComboBox.SelectedItem is Room selectedRoom)
                        {
                            var combo = grid.Columns?.Where(o => o is GridViewComboBoxColumn)
                                .FirstOrDefault(c =>
                                    (c as GridViewComboBoxColumn)?.UniqueName == "NoiseTypeColumn");
                            if (combo is GridViewComboBoxColumn comboBoxColumn)
                            {
                                var noisetype = comboBoxColumn.ItemsSource as IEnumerable<NsNoiseType>;
                                if (noisetype != null)
                                {
                                    // Picking the external room selects TransmissionGround only if
                                    // that type is in the column's list. Picking any other room
                                    // while the type is TransmissionGround falls back to
                                    // TransmissionDirect; other types are left alone.
                                    if (selectedRoom.Id == Room.ID_EXTERN_ROOM)
                                    {
                                        var selected =
                                            noisetype.FirstOrDefault(n => n.Id == NoiseType.TransmissionGround);
                                        if (selected != null)
                                            selectedPartition.NoiseType = selected.Id;
                                    }
                                    else
                                    {
                                        if (selectedPartition.NoiseType == NoiseType.TransmissionGround)
                                            selectedPartition.NoiseType = NoiseType.TransmissionDirect;
                                    }
                                }
                            }
                        }
                }
            }
        }
    }

    /// <summary>
    /// Keeps the grid's default insertion and asks GridRooms to scroll to the new item, then opens
    /// the editor of its first cell once the row is realized.
    /// </summary>
    private void Partitions_AddingNewDataItem(object? sender, GridViewAddingNewEventArgs e)
    {
        GridRooms.ScrollIntoViewAsync(
            e.NewObject,
            f =>
            {
                if (f is GridViewRow row)
                    ((GridViewCell)row.Cells[0])?.BeginEdit();
            });
    }

    /// <summary>
    /// Same scroll-and-edit step as for partitions, also on GridRooms and without cancelling the
    /// default insertion.
    /// </summary>
    private void Equipments_AddingNewDataItem(object? sender, GridViewAddingNewEventArgs e)
    {
        GridRooms.ScrollIntoViewAsync(
            e.NewObject,
            f =>
            {
                if (f is GridViewRow row)
                    ((GridViewCell)row.Cells[0]).BeginEdit();
            });
    }
}
