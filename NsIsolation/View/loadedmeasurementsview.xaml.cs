/*
 * Dialog code-behind for choosing the loaded measurements of a building element, with the view
 * model picked by the element's type. BuildingEquipment and MisureImpianto get
 * LoadedMeasurementsForEquipmentsVM, and every other element gets LoadedMeasurementsVM. Both view
 * models receive the download and file-picker delegates. Only the equipment view model also
 * receives the session-selection delegate and is refreshed when the window loads. This file picker
 * also accepts a chosen folder as the remembered location.
 */
using MiriLia.NsAnalysisBase.Db;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Indexes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Telerik.Windows.Controls;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ResourceDictionaries.Interface;
using MiriLia.NsModules.ResourceDictionaries.Model;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.Model;


namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for LoadedMeasurementsView.xaml
    /// </summary>
    public partial class LoadedMeasurementsView : OkCancelWindow
    {
        /// <summary>
        /// Null if DataContext is not a LoadedMeasurementsVM, in which case the delegate wiring
        /// below is skipped.
        /// </summary>
        LoadedMeasurementsVM ViewModel => this.DataContext as LoadedMeasurementsVM;


        BaseLogged _log = new BaseLogged();

        public LoadedMeasurementsView(IsolationMainVM mainVM, IBuildingElement elementSelected)
        {
            InitializeComponent();
            // This type test decides which features the window has: later code tests for
            // LoadedMeasurementsForEquipmentsVM to enable session selection and the load-time
            // refresh.
            if (elementSelected is BuildingEquipment || elementSelected is MisureImpianto)
                DataContext = new LoadedMeasurementsForEquipmentsVM(mainVM, elementSelected);
            else
                DataContext = new LoadedMeasurementsVM(mainVM, elementSelected);
            if (this.ViewModel != null)
            {
                this.ViewModel.DownloadMeasurementsAction = DownloadMeasurementsDlg;
                this.ViewModel.GetDl5OrDodlFile = GetDl5OrDodlFileDlg;
                // Only the equipment view model exposes SelectSessions, so the pattern match both
                // checks the type and gives typed access.
                if (this.ViewModel is LoadedMeasurementsForEquipmentsVM  data)
                {
                    data.SelectSessions = SelectSessions;
                }
            }
        }

        private void SelectSessions(IEnumerable<NsMisuraViewWithType> selSessions)
        {
            // Replaces the grid selection with the given sessions; an empty sequence simply clears
            // it.
            GridViewMisurazioni.SelectedItems.Clear();
            foreach (var selSess in selSessions)
            {
                GridViewMisurazioni.SelectedItems.Add(selSess);
            }
        }

        private void SelectDocuments(IEnumerable<NsDocument> selDocs)
        {
            // Same replace behaviour as SelectSessions, applied to documents in the same grid.
            GridViewMisurazioni.SelectedItems.Clear();
            foreach (var selSess in selDocs)
            {
                GridViewMisurazioni.SelectedItems.Add(selSess);
            }
        }

        private bool DownloadMeasurementsDlg(IsolationMainVM mainVM)
        {
            var dlg = new MeasurementsView(mainVM);
            bool bRet = false;
            // Modal measurements dialog owned by the hosting window. On true the chosen
            // RoomMeasurements2 go to UpdateMeasurements and the method returns true; otherwise
            // nothing changes and it returns false.
            if (dlg.ShowDialog(Window.GetWindow(this), mainVM) == true)
            {
                this.ViewModel?.UpdateMeasurements(dlg.ViewModel?.RoomMeasurements2);
                bRet = true;
            }
            return bRet;
        }

        private Dl5OrDodlFiles GetDl5OrDodlFileDlg(string lastFolder, bool allowFolders)
        {
            var ret = new Dl5OrDodlFiles();
            try
            {
                var filter = Utility.LoadString("InstrumentFiltroDialog");
                var header = Utility.LoadString("InstrumentHeaderDialog");
                var fileSelected = Utility.GetOpenPath("", lastFolder, "dodl", header, filter, true, allowFolders);
                if (fileSelected?.Count > 0)
                {
                    ret.Files.AddRange(fileSelected);
                    // If the first selection is an existing folder, it is kept as it is; a file
                    // gives its parent folder, so folder\a.dodl gives folder.
                    ret.LastFile = System.IO.Directory.Exists(fileSelected[0]) ? fileSelected[0] : System.IO.Path.GetDirectoryName(fileSelected[0]);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and the result built so far is returned, so callers never see
                // an exception from the picker.
                _log.Log.Error(e);
            }
            return ret;
        }

        private void GridViewSelectColumn_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void OkCancelWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the equipment view model has selected elements to refresh; the plain view model
            // is left as it was constructed.
            if (this.ViewModel is LoadedMeasurementsForEquipmentsVM  data)
            {
                data.RefreshSelectedElements();
            }
        }
    }
}
