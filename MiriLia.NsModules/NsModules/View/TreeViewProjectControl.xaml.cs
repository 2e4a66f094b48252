/*
 * Code-behind for the project tree, a Telerik RadTreeView wrapped in a user control. It forwards
 * the tree's selection, context-menu and double-click events to outside listeners. It also hands
 * the main view model delegates to call back into: a measurement dialog and an expand/collapse-all
 * action once the tree loads, and a refresh action when the data context changes. Double-clicking
 * a measurement plays its source's audio. The path helpers let callers save and restore the viewed
 * element as a path string.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;

namespace MiriLia.NsModules.View
{
    public partial class TreeViewProjectControl : UserControl
    {
        private MainWindowViewModel _mainVM => (MainWindowViewModel)(this.DataContext);
        #region "DependencyProperty"
        public static readonly DependencyProperty nsSorgenteProperty = DependencyProperty.Register("nsSorgente", typeof(NsSorgente), typeof(TreeViewProjectControl), new PropertyMetadata(null));
        #endregion
        #region "Proprietà"

        public ItemCollection Items => this.TreeViewProjects.Items;
        public RadTreeViewItem SelectedContainer => TreeViewProjects.SelectedContainer;
        public NsSorgente nsSorgente
        {
            get => (NsSorgente)GetValue(nsSorgenteProperty);
            set => SetValue(nsSorgenteProperty, value);
        }
        #endregion
        #region "Costruttore"
        public TreeViewProjectControl()
        {
            this.InitializeComponent();
            // The handler is registered at class level, so OnTreeViewItemMouseDown runs for
            // mouse-downs on any RadTreeViewItem, not only on items in this tree.
            EventManager.RegisterClassHandler(typeof(RadTreeViewItem), Mouse.MouseDownEvent, new MouseButtonEventHandler(OnTreeViewItemMouseDown));
        }
        #endregion
        #region "Rende targetType"

        public void ExpandItemByPath(string path)
        {
            this.TreeViewProjects.ExpandItemByPath(path);
        }
        /// <summary>
        /// Restores a view from a path, such as one returned by GetSelectedPath. It refreshes the
        /// items, expands down to the path and selects the item found there. A null or empty path
        /// does nothing.
        /// </summary>
        public void RipristinaViewedElement(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                Items.Refresh();
                ExpandItemByPath(path);
                this.TreeViewProjects.SelectedItem = this.TreeViewProjects.GetItemByPath(path);
            }
        }
        #endregion
        #region " "
        /// <summary>
        /// Returns the full path of the selected container. When nothing is selected, or reading
        /// the path throws, it returns an empty string, so callers never get null.
        /// </summary>
        public String GetSelectedPath()
        {
            String path = String.Empty;
            try
            {
                path = (this.SelectedContainer?.FullPath ?? String.Empty);
            }
            catch (Exception)
            {
            }
            return path;
        }
        #endregion

        public RadTreeViewItem GetClickedElement()
        {
            return this._projectViewMenu.GetClickedElement<RadTreeViewItem>();
        }
        /// <summary>
        /// Opens the measurement dialog modally and returns the measurements it collected.
        /// AttesaDl5 is reset to false first, so a cancelled dialog leaves it false. On cancel, or
        /// when the dialog took its data from a file, the freshly created empty dictionary is
        /// returned.
        /// </summary>
        private ConcurrentDictionary<String, Dl5> DlgGetMisurazioni()
        {
            var dlg = new NoiseStudioView(this._mainVM, false, this._mainVM);
            var misurazioni = new ConcurrentDictionary<String, Dl5>();
            this._mainVM.AttesaDl5 = false;
            if (dlg.ShowDialog(Window.GetWindow(this)).GetValueOrDefault())
            {
                // A .dl5 file is uploaded once the dialog closes; its sessions reach the project through Dl5ToLoad.
                if (!(this._mainVM.AttesaDl5 = dlg.ViewModel.FromFile))
                    misurazioni = dlg.Misurazioni;
            }
            return misurazioni;
        }
        /// <summary>
        /// Espande o collassa l'intero TreeViewControl
        /// </summary>
        /// <param name="expand"></param> "E" -> espande , "C" -> collassa
        protected virtual void ExpandOrCollapseAll(String expand)
        {
            // Any value other than "E" or "C", including null, matches no case and leaves the tree
            // unchanged.
            switch (expand)
            {
                case "E":
                    {
                        this.TreeViewProjects.ExpandAll();
                        break;
                    }
                case "C":
                    {
                        this.TreeViewProjects.CollapseAll();
                        break;
                    }
            }
        }
        #region TreeViewProjects
        public event EventHandler TreeViewProjects_ItemDoubleClickEvent;
        /// <summary>
        /// Makes the clicked tree element the view model's selected item, then acts on that
        /// selection. If the click did not land on a TreeViewElementBase, the earlier SelectedItem
        /// is used unchanged.
        /// </summary>
        private void TreeViewProjects_ItemDoubleClick(object sender, RadRoutedEventArgs e)
        {
            var item = e.OriginalSource as RadTreeViewItem;
            if (item != null)
            {
                var itemAttivo = item.Item as TreeViewElementBase;
                if (itemAttivo != null)
                {
                    this._mainVM.SelectedItem = itemAttivo;
                }
            }
            Misura misura = _mainVM.SelectedItem as Misura;
            if (misura != null)
            {
                // Without source info the double-click is handed to
                // TreeViewProjects_ItemDoubleClickEvent listeners instead of playing audio, and
                // handling stops here.
                if (misura.SorgenteInfo == null)
                {//sorgente non presente nel progetto
                    TreeViewProjects_ItemDoubleClickEvent?.Invoke(this, e);
                    return;
                }
                if (misura.SorgenteInfo.Sorgente.AudioSignal != null)
                {
                    // Playback starts at TimeSpan.Zero and uses the measurement's project id and
                    // source id. It is skipped when the source has no audio signal or the
                    // measurement has no project.
                    if (misura.Project != null)
                        _mainVM.ComandiSorgenti.Player.PlaySound(misura.Project.Id, TimeSpan.Zero, misura.SorgenteInfo.Id);
                }
            }
            else
            {
                if (_mainVM.SelectedItem is NamedSection namedSection)
                {
                    // Only named sections with Id "5" or "6" run LoadMisuraCommand. Any other
                    // section does nothing on double-click.
                    if (namedSection.Id == "5" || namedSection.Id == "6")
                    {
                        _mainVM.LoadMisuraCommand.Execute(namedSection);
                    }
                }
            }
        }
        public event RoutedEventHandler TreeViewProjects_SelectedEvent;
        private void TreeViewProjects_Selected(object sender, RoutedEventArgs e) => TreeViewProjects_SelectedEvent?.Invoke(this, e);
        public event SelectionChangedEventHandler TreeViewProjects_SelectionChangedEvent;
        private void TreeViewProjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected item is copied into TreeViewProjects_SelectedItem before the event is
            // raised, so listeners already see the new value.
            this.TreeViewProjects_SelectedItem = this.TreeViewProjects.SelectedItem;
            TreeViewProjects_SelectionChangedEvent?.Invoke(this, e);
        }
        #endregion
        #region RadContextMenu
        public event RoutedEventHandler RadContextMenu_OpenedEvent;
        private void RadContextMenu_Opened(object sender, RoutedEventArgs e) => RadContextMenu_OpenedEvent?.Invoke(this, e);
        private void OnTreeViewItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            RadTreeViewItem item = sender as RadTreeViewItem;

            // Only right-button presses are acted on. The item is selected and the event is marked
            // handled, so ordinary handlers further along the route skip it. Left clicks pass
            // through untouched.
            if (item != null && item is RadTreeViewItem && e.RightButton == MouseButtonState.Pressed)
            {
                (item as RadTreeViewItem).IsSelected = true;
                e.Handled = true;
            }
        }
        public event RadRoutedEventHandler RadContextMenu_OpeningEvent;
        private void _projectViewMenu_Opening(object sender, RadRoutedEventArgs e) => RadContextMenu_OpeningEvent?.Invoke(this, e);
        #endregion
        /// <summary>
        /// Bindable copy of the tree's selected item, written by TreeViewProjects_SelectionChanged
        /// and null by default.
        /// </summary>
        public object TreeViewProjects_SelectedItem
        {
            get { return GetValue(TreeViewProjects_SelectedItemProperty); }
            set { SetValue(TreeViewProjects_SelectedItemProperty, value); }
        }
        public static readonly DependencyProperty TreeViewProjects_SelectedItemProperty = DependencyProperty.Register("TreeViewProjects_SelectedItem", typeof(object), typeof(TreeViewProjectControl), new PropertyMetadata(null));

        #region Gestione Eventi
        private void OnDragInitialize(object sender, DragInitializeEventArgs e)
        {
            e.AllowedEffects = DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Scroll;
        }

        /// <summary>
        /// Registers OnDragInitialize on the tree itself. If a view model is present, it also hands
        /// the view model DlgGetMisurazioni and ExpandOrCollapseAll as callbacks. With no data
        /// context yet, the callbacks are not set here.
        /// </summary>
        private void TreeViewProjects_Loaded(object sender, RoutedEventArgs e)
        {
            // target is the UIElement on which the handler is regitered
            DragDropManager.AddDragInitializeHandler(sender as DependencyObject, OnDragInitialize);
            if (_mainVM != null)
            {
                _mainVM.GetMisurazioni = DlgGetMisurazioni;
                _mainVM.ProjectVM.ExpandOrCollapseAll = ExpandOrCollapseAll;
            }
        }
        private object _lastSelectedItem;
        /// <summary>
        /// Gestione del click sul TreeViewProjects.
        /// Memorizza nella properties _lastSelectedItem l'oggetto ciccato
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewProjects_ItemClick(object sender, RadRoutedEventArgs e)
        {
            _lastSelectedItem = e.OriginalSource;
        }

        private void TreeViewProjects_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        #endregion
        /// <summary>
        /// Gives the view model's measurement commands the Refresh action whenever the data context
        /// becomes a MainWindowViewModel. The as-cast makes any other context a no-op.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //1) Comandi Misure
            var mainVM = (this.DataContext as MainWindowViewModel);
            if (mainVM != null)
            {
                mainVM.TabRisultati.ComandiMisure.RefreshProject = Refresh;
            }
        }

        /// <summary>
        /// Recreates the tree's item view, then forces the ItemsSource binding to re-read its
        /// source so the tree shows the current collection. In WPF, ItemCollection derives from
        /// CollectionView, which makes the cast valid.
        /// </summary>
        private void Refresh()
        {
            var view = (CollectionView)this.TreeViewProjects.Items;
            view.Refresh();
            this.TreeViewProjects.GetBindingExpression(RadTreeView.ItemsSourceProperty).UpdateTarget();
        }
    }
}
