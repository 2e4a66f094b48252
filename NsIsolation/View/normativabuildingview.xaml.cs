/*
 * Dialog for viewing and editing a building standard with its index descriptions and territorial
 * classes. It serves as an INormativaView by forwarding each interface member to the
 * OkCancelWindow base, and hands back the edited standard through the view model's GetNormativa.
 * The constructor gives the view model two editor callbacks that open modal index and class
 * editors and return the edited object or null. Mouse and context-menu handlers keep a read-only
 * standard from being changed and bind the class commands only when the class grid is clicked.
 */
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MiriLia.NsUtility;
using System.Windows.Controls;
using MiriLia.NsModules.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows;
using MiriLia.NsModules.ResourceDictionaries.Interface;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for NormativaBuildingView.xaml
    /// </summary>
    public partial class NormativaBuildingView : OkCancelWindow, INormativaView
    {
        /// <summary>
        /// These explicit implementations can be reached only through INormativaView, and each one
        /// just forwards to the base window.
        /// </summary>
        Nullable<bool> INormativaView.ShowDialog(Window owner, MiriLia.NsModules.ResourceDictionaries.ViewModel.MainVMBase mainVM = null)
        {
            return base.ShowDialog(owner, mainVM);
        }
        void INormativaView.Show(Window owner)
        {
            base.Show(owner);
        }
        void INormativaView.RaiseOkButtonClick()
        {
            base.RaiseOkButtonClick();
        }
        private IsolationMainVM _mainVM = null;
        /// <summary>
        /// This is a direct cast, so it throws if DataContext is anything but a
        /// NormativaBuildingVM; Normativa depends on it.
        /// </summary>
        public NormativaBuildingVM ViewModel => (NormativaBuildingVM)this.DataContext;
        System.Windows.Input.ICommand INormativaView.OkCommand { get => base.OkCommand; set => base.OkCommand = value; }
        /// <summary>
        /// Evaluated on every read, so it always reflects the view model's current state.
        /// </summary>
        public object Normativa => this.ViewModel.GetNormativa();

        public NormativaBuildingView(IsolationMainVM mainVM, StandardIndex normativa)
        {
            InitializeComponent();
            var d = new NormativaBuildingVM(mainVM, normativa) { };
            this.DataContext = d;
            // Kept for the editor callbacks below, which open child windows with the same main
            // view model.
            _mainVM = mainVM;

            // Index editor callback: it opens EditIndexView modally over this window and returns
            // the index from EditIndexVM.GetIndex only when the dialog returns true; any other
            // result gives null.
            var edF = new Func<IndexDescription, List<string>, List<string>, bool, IndexDescription>((description, classIds, indexCodes, isNew) =>
            {
                var editView = new EditIndexView(_mainVM, description, classIds, indexCodes, isNew);
                var res = editView.ShowDialog(Window.GetWindow(this));
                if (res == true)
                {
                    return (editView.DataContext as EditIndexVM)?.GetIndex();
                }
                return null;
            });
            // Same pattern for territorial classes: the edited Classe when the dialog returns
            // true, null otherwise.
            Func<ClasseTerritoriale, List<string>, bool, ClasseTerritoriale> ecClass = (territoriale, ids, isNew) =>
            {
                var editView = new EditClasseTerritorialeView(_mainVM, territoriale, ids, isNew);
                var res = editView.ShowDialog(Window.GetWindow(this));
                if (res == true)
                {
                    return (editView.DataContext as EditClasseTerritorialeVM)?.Classe;
                }
                return null;
            };
            d.EditClasseFunc = ecClass;
            d.EditIndexFunc = edF;
        }

        private void RadContextMenu_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (this.DataContext is NormativaBuildingVM data)
            {
                var cm = sender as RadContextMenu;
                if (cm != null)
                {
                    var p = cm.UIElement;
                    var grid = p as RadGridView;
                    if (grid != null)
                    {
                        // For a read-only standard the menu opening is cancelled entirely, so none
                        // of its commands can run.
                        if (data.Normativa.IsReadOnly)
                        {
                            e.Handled = true;
                            return;
                        }
                        // Cast requires every menu item to be a RadMenuItem; any other item type
                        // makes it throw.
                        var l = cm.Items.Cast<RadMenuItem>().ToList();
                        var i = l.FirstOrDefault(i => i.Name == "MiAdd");
                        if (i != null)
                            i.Command = grid.Name == nameof(GridClassi) ? data.AddClassCommand : null;
                        i = l.FirstOrDefault(i => i.Name == "MiEdit");
                        if (i != null)
                            i.Command = grid.Name == nameof(GridClassi) ? data.EditClassCommand : null;
                        i = l.FirstOrDefault(i => i.Name == "MiRemove");
                        if (i != null)
                            i.Command = grid.Name == nameof(GridClassi) ? data.RemoveClassCommand : null;
                    }
                }
            }
        }

        private void GridIndexes_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is NormativaBuildingVM data)
            {
                if (sender is RadGridView radGridView)
                {
                    var pos = e.OriginalSource as UIElement;
                    // The search starts at the visual parent of the clicked element and walks its
                    // ancestors until it finds a row holding an index or a class.
                    var tmp = System.Windows.Media.VisualTreeHelper.GetParent(pos);
                    var parents = (tmp as UIElement).GetParents();
                    foreach (var p in parents)
                    {
                        if (p is GridViewRow row)
                        {
                            if (row.DataContext is IndexDescription || row.DataContext is ClasseTerritoriale)
                            {
                                // Only a class row changes the selection; an index row ends the
                                // search and leaves ClassSelected as it was.
                                if (row.DataContext is ClasseTerritoriale ct)
                                {
                                    data.ClassSelected = ct;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void RadListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        private void IndexList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void IndexList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is NormativaBuildingVM data)
            {
                if (data.Normativa.IsReadOnly)
                {
                    // Handling the preview event stops the left click from reaching the list, so
                    // its selection cannot change while the standard is read-only.
                    e.Handled = true;
                }
            }
        }
    }
}
