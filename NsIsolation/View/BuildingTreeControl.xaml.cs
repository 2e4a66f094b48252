/*
 * Drives a building tree from its code-behind. A right-click records the tree item under the
 * cursor, and the context-menu handlers then act on that stored item: they open
 * measurement-assignment windows, start a manual import, show measurement properties, remove
 * measurements and include or exclude a measurement. When the control is loaded inside the
 * application's main window, it hands the view model delegates for expanding, collapsing and the
 * properties dialog, so the view model can drive the tree. Selection changes push the element into
 * the view model, reveal and expand its path and recolor labels. Closing an assignment window with
 * a positive result copies its chosen measurements into the project view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TreeListView;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsUtility;
using MiriLia.NsEnvironment.View;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.ResourceDictionaries.ViewModel;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Logica di interazione per BuildingTreeControl.xaml
    /// </summary>
    public partial class BuildingTreeControl : UserControl
    {
        private BaseLogged _log = new BaseLogged();
        /// <summary>
        /// Set only by the right-button handler, and read by every context-menu handler, so menu
        /// actions target the item under the cursor rather than the selected one. It is null until
        /// the first right-click that lands on an item.
        /// </summary>
        private RadTreeViewItem? _clickedTreeViewItem;

        public BuildingTreeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chooses the equipment window or the generic measurement window for the view model's
        /// selected element, makes the main window its owner and shows it without blocking. The
        /// chosen measurements are applied later in AssegnaMisure_Closed, so callers set the
        /// selected element first, as MIAssegnaMisure_Click does.
        /// </summary>
        public OkCancelWindow OpenMeasurementsWindow(IsolationMainVM mainVM, bool equipment)
        {
            OkCancelWindow? wnd = null;
            // The cast yields null when the selected element is not an IBuildingElement, and that
            // null is handed to the window as it is.
            var building_element = (mainVM.BuildingTree.ProjectVM.SelectedElement as IBuildingElement);
            if (equipment)
            {
                wnd = new LoadedMeasurementsForEquipmentsView(mainVM, building_element);
                wnd.Owner = (System.Windows.Controls.ContentControl)Application.Current.MainWindow;
            }
            else
            {
                wnd = new LoadedMeasurementsView(mainVM, building_element);
                wnd.Owner = (System.Windows.Controls.ContentControl)Application.Current.MainWindow;
            }

            if (wnd != null)
            {
                // Subscribing before Show makes sure the closing result reaches the handler that
                // assigns the measurements.
                wnd.Closed += AssegnaMisure_Closed;
                wnd.Show();
            }
            return wnd;
        }

        /// <summary>
        /// Opens the properties dialog for one measurement, modal to this control's window. It does
        /// nothing when the DataContext is not an IsolationMainVM.
        /// </summary>
        private void DlgProprietàMisura(OctaveMeasureDoc? m)
        {
            var vm = this.DataContext as IsolationMainVM;
            if (vm != null)
            {
                var dlg = new MisuraPropView(m!);
                dlg.ShowDialog(Window.GetWindow(this), vm);
            }
        }

        /// <summary>
        /// Acts on the subtree below the last right-clicked item: "E" expands all of it and "C"
        /// collapses all of it. Any other code, or no clicked item yet, does nothing. It is handed
        /// to the view model as ExpandLevelAction on load.
        /// </summary>
        private void ExpandLevel(string expand)
        {
            if (_clickedTreeViewItem != null)
            {
                switch (expand)
                {
                    case "E":
                        _clickedTreeViewItem.ExpandAll();
                        break;
                    case "C":
                        _clickedTreeViewItem.CollapseAll();
                        break;
                }
            }
        }

        /// <summary>
        /// Acts on the whole tree: "E" expands everything, "EA" opens down to the apartments, "ER"
        /// opens down to the rooms and "C" collapses everything. Unknown codes are ignored.
        /// </summary>
        private void ExpandOrCollapseAll(string expand)
        {
            switch (expand)
            {
                case "E":
                    this.BuildingTree.ExpandAll();
                    break;
                case "EA":
                    ExpandToApartment();
                    break;
                case "ER":
                    ExpandToRoom();
                    break;
                case "C":
                    this.BuildingTree.CollapseAll();
                    break;
            }
        }

        /// <summary>
        /// Collapses first so that only the paths opened here stay expanded, then expands each
        /// project node by its text path. The guard checks the current project's building, but the
        /// loop covers every project in the list.
        /// </summary>
        private void ExpandToApartment()
        {
            this.BuildingTree.CollapseAll();
            var mainVM = this.DataContext as IsolationMainVM;
            if (mainVM != null)
            {
                if (mainVM.CurrentProject?.Building != null)
                {
                    foreach (var p in mainVM.ProjectVM.Projects)
                    {
                        if (p != null)
                            this.BuildingTree.ExpandItemByPath(p.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Collapses first, then expands every apartment of the current project, so the rooms
        /// beneath them become visible. For example, project text "P1", separator "\" and apartment
        /// path "A1" give the path "P1\A1".
        /// </summary>
        private void ExpandToRoom()
        {
            this.BuildingTree.CollapseAll();
            var mainVM = this.DataContext as IsolationMainVM;
            if (mainVM != null)
            {
                if (mainVM.CurrentProject?.Building != null)
                {
                    foreach (var f in mainVM.CurrentProject.Building.Apartments)
                    {
                        if(f != null)
                        {
                            // A unit sits under its project, the tree's root.
                            var path = mainVM.CurrentProject + this.BuildingTree.PathSeparator + f.GetPath(null);
                            this.BuildingTree.ExpandItemByPath(path);
                        }
                    }
                }
            }
        }

        private void OnDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs args)
        {
            var data = args.Data.GetData("DragData");
           
        }

    #region Property

    #endregion

    #region Event Handler
    /// <summary>
    /// Each assignment replaces any earlier delegate, so the view model calls into the tree that
    /// was loaded in the main window most recently.
    /// </summary>
    private void BuildingTree_Loaded(object sender, RoutedEventArgs e)
    {
        var vm = this.DataContext as IsolationMainVM;
        // The trees of the wizard and of the measurements dialog show the same projects; the
        // callbacks stay with the main window's tree, which outlives them.
        if(vm != null && Window.GetWindow(this) == Application.Current.MainWindow)
        {
            vm.ProjectVM.ExpandOrCollapseAll = ExpandOrCollapseAll;
            vm.ProjectVM.MisuraSettings = this.DlgProprietàMisura;
            vm.BuildingTree.ExpandLevelAction = this.ExpandLevel;
        }        
    }

    /// <summary>
    /// Makes the right-clicked item the selected element before opening the window, because
    /// OpenMeasurementsWindow reads the selected element. Here the second argument is false,
    /// whereas the selection handler passes true. An equipment item gets the equipment window.
    /// </summary>
    private void MIAssegnaMisure_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            var vm = this.DataContext as IsolationMainVM;
            if (vm != null && _clickedTreeViewItem != null)
            {

                vm.ProjectVM.SetSelectedElement(_clickedTreeViewItem.DataContext, false);
                
                var is_equipment = _clickedTreeViewItem.DataContext is BuildingEquipment;
                OpenMeasurementsWindow(vm, is_equipment);
            }
        }

    /// <summary>
    /// Opens a modal import window, but only for a MisurePosizione item. This matches the
    /// visibility rule in MIAssegnaMisureManual_Loaded.
    /// </summary>
    private void MIAssegnaMisureManaulmente_Click(object sender, RadRoutedEventArgs e)
    {
        var vm = this.DataContext as IsolationMainVM;
        if (vm != null)
        {
            var data = _clickedTreeViewItem?.DataContext as MisurePosizione;
            if (data != null)
            {
                var wnd = new ManualImportMeasurementView(vm, data);
                wnd.Owner = (System.Windows.Controls.ContentControl)Application.Current.MainWindow;
                wnd.ShowDialog();
            }
        }
    }

    //Evento scatenato dalla chiusura della finestra dal cui dialogResult
    //si ricavano le misure da assegnare all'edificio
    private void AssegnaMisure_Closed(object sender, WindowClosedEventArgs e)
        {
            // A null or false DialogResult leaves the project unchanged; only a true result
            // applies the window's SelectedMeasurements.
            var wnd = sender as OkCancelWindow;

            if ((e.DialogResult ?? false) && wnd != null)
            {
                var mainVM = this.DataContext as IsolationMainVM;
                if (mainVM != null)
                {
                    var vm = wnd.DataContext as LoadedMeasurementsVM;
                    if (vm != null)
                        mainVM.ProjectVM.SetMeasurements(vm.SelectedMeasurements);
                }
            }
        }

        /// <summary>
        /// What is removed depends on the clicked item, checked in this order: a measurement under
        /// a MisurePosizione removes that one measurement; a MisureImpianto node clears all of its
        /// measurements; a measurement under a MisureImpianto removes just that one. Each branch
        /// marks the project Modified, and an item that matches no branch changes nothing.
        /// </summary>
        private void MIRemoveMisure_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            var vm = this.DataContext as IsolationMainVM;
            if(vm != null && vm.CurrentProject != null)
            {
                var m = _clickedTreeViewItem?.ParentItem?.Item as MisurePosizione;
                if (m != null)
                {
                    m.RemoveMisura(_clickedTreeViewItem!.Item as OctaveMeasureDoc);
                    vm.CurrentProject.Status = ModifyStatus.Modified;
                }
                else
                {

                    var m1 = _clickedTreeViewItem?.Item as MisureImpianto;
                    if (m1 != null)
                    {
                        m1.RemoveAllMisure();
                        vm.CurrentProject.Status = ModifyStatus.Modified;
                    }
                    else
                    {
                        var m2 = _clickedTreeViewItem?.ParentItem?.Item as MisureImpianto;
                        if (m2 != null)
                        {
                            m2.RemoveMisura(_clickedTreeViewItem!.Item as MeasureDoc);
                            vm.CurrentProject.Status = ModifyStatus.Modified;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any exception in the handler is logged and not rethrown, so a failing selection cannot
        /// break the tree.
        /// </summary>
        private void BuildingTree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var vm = this.DataContext as IsolationMainVM;
                if (vm != null)
                {
                    // When the selection is cleared, AddedItems is empty, so nothing is pushed and
                    // no label is recolored.
                    if ((e.AddedItems?.Count ?? 0) > 0)
                    {
                        var treeview = sender as RadTreeView;
                        if (treeview != null)
                        {
                            vm.ProjectVM.SetSelectedElement(e.AddedItems![0]!, true);

                            if (e.AddedItems[0] is IBuildingElement sel_element)
                            {
                                var path_for_chart = string.Empty;
                                // For a partition, GetPath receives the localized label of its
                                // noise type; for example, an impact partition passes the
                                // "ImpactLabel" string. Other elements, and unknown noise types,
                                // pass an empty string.
                                if (sel_element is BuildingPartition fp)
                                {
                                    path_for_chart = fp.NoiseType switch
                                    {
                                        NoiseType.Facade => Utility.LoadString("FacadeLabel"),
                                        NoiseType.Impact => Utility.LoadString("ImpactLabel"),
                                        NoiseType.Airborne => Utility.LoadString("AirborneLabel"),
                                        _ => string.Empty,
                                    };
                                }

                                var path = sel_element.GetPath(path_for_chart);
                                // Scrolls to the element's path first, then expands the node at
                                // that same path.
                                this.BuildingTree.BringPathIntoView(path!);
                                this.BuildingTree.ExpandItemByPath(path!);
                                // The new selection is drawn black. The previous selection turns
                                // slate grey only when it is a building element that is not
                                // complete; a complete one keeps its current color.
                                SetForeground(treeview, sel_element, Colors.Black);
                                if (e.RemovedItems.Count > 0)
                                {
                                    if (e.RemovedItems[0] is IBuildingElement be && !be.IsComplete)
                                    {
                                        SetForeground(treeview, be, Colors.LightSlateGray);
                                    }

                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }
        }

        /// <summary>
        /// Looks for the element's container anywhere in the tree and recolors the first TextBlock
        /// found inside it. If no TextBlock is found, nothing changes.
        /// </summary>
        private static void SetForeground(RadTreeView tv, IBuildingElement element, Color color)
        {
            var tv_item = tv.ContainerFromItemRecursive(element);
            var txt_block = Utility.GetChildOfType<TextBlock>(tv_item);
            if (txt_block != null)
                txt_block.Foreground = new SolidColorBrush(color);
        }
   
    private void MIProprietàMisura_Click(object sender, RadRoutedEventArgs e)
    {
        var mi = sender as RadMenuItem;
        if (mi != null)
        {
            // The measurement is the right-clicked item (the menu shares the tree's DataContext).
            var clickItem = _clickedTreeViewItem?.DataContext as OctaveMeasureDoc;
            if (clickItem != null)
            {
                DlgProprietàMisura(clickItem);
            }
        }
    }


    #region ContextMenu
        /// <summary>
        /// Climbs the visual tree, starting at the hit element's parent, until it reaches a
        /// RadTreeViewItem. A click that lands outside every item keeps the previous clicked item
        /// and ClickedElement. The menu handlers read what is stored here.
        /// </summary>
        private void BuildingTree_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as UIElement;
            var parent = VisualTreeHelper.GetParent(originalSource) as UIElement;

            while (parent != null && !(parent is RadTreeViewItem))
            {
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            var tv = parent as RadTreeViewItem;
            if(tv != null)
            {
                var vm = this.DataContext as IsolationMainVM;
                if (vm != null)
                {
                    this._clickedTreeViewItem = tv;
                    vm.ProjectVM.ClickedElement = tv.DataContext;
                }
            }
        }

        private void RadContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the manual-assignment entry only when the right-clicked item is a MisurePosizione;
        /// otherwise the entry is collapsed.
        /// </summary>
        private void MIAssegnaMisureManual_Loaded(object sender, RoutedEventArgs e)
        {
            var mi = e.Source as RadMenuItem;
            if(mi != null)
            {
                mi.Visibility = _clickedTreeViewItem?.DataContext is MisurePosizione ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    #endregion

    /// <summary>
    /// Checking the entry runs the activate command, and unchecking it runs the deactivate command.
    /// The check mark therefore follows the measurement's Active state.
    /// </summary>
    private void MIDisableMisura_Checked(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as IsolationMainVM;
            if (vm != null)
            {
                var clickItem = _clickedTreeViewItem?.DataContext as OctaveMeasureDoc;
                if (clickItem != null)
                {
                        vm.BuildingTree.ProjectVM.ActivateMisuraCommand.Execute(clickItem);
                }
            }
        }

        private void MIDisableMisura_Unchecked(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as IsolationMainVM;
            if (vm != null)
            {
                var clickItem = _clickedTreeViewItem?.DataContext as OctaveMeasureDoc;
                if (clickItem != null)
                {
                    vm.BuildingTree.ProjectVM.DeActivateMisuraCommand.Execute(clickItem);
                }
            }
        }

    /// <summary>
    /// Syncs the check mark with the measurement's Active flag. An active measurement shows the
    /// "EscludiMisuraLabel" text as header and tooltip, and an inactive one shows
    /// "IncludiMisuraLabel".
    /// </summary>
    private void MIDisableMisura_Loaded(object sender, RoutedEventArgs e)
    {
        var mi = sender as RadMenuItem;
        if(mi != null)
        {
            var clickItem = _clickedTreeViewItem?.DataContext as OctaveMeasureDoc;
            if (clickItem != null)
            {
                mi.IsChecked = clickItem.Active;
                mi.Header = mi.IsChecked ? Utility.LoadString("EscludiMisuraLabel") : Utility.LoadString("IncludiMisuraLabel");
                mi.ToolTip = mi.IsChecked ? Utility.LoadString("EscludiMisuraLabel") : Utility.LoadString("IncludiMisuraLabel");
            }
        }
    }

    #endregion
    }
}
