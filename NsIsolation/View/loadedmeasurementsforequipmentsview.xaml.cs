/*
 * Dialog code-behind for choosing loaded measurements of an equipment element. The constructor
 * creates the view model and hands it delegates, so the view model can drive the window. Through
 * them it can open the measurement-download dialog, open an instrument file picker, and replace
 * the grid selection with given sessions or documents. After the window loads, the view model is
 * asked to refresh its selected elements.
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
    /// Interaction logic for LoadedMeasurementsForEquipmentsView.xaml
    /// </summary>
    public partial class LoadedMeasurementsForEquipmentsView : OkCancelWindow
    {
        /// <summary>
        /// Null whenever DataContext is not a LoadedMeasurementsForEquipmentsVM, which is why every
        /// use goes through a null check or ?.
        /// </summary>
        LoadedMeasurementsForEquipmentsVM ViewModel => this.DataContext as LoadedMeasurementsForEquipmentsVM;


        /// <summary>
        /// Logger that receives any exception raised while choosing instrument files.
        /// </summary>
        BaseLogged _log = new BaseLogged();

        public LoadedMeasurementsForEquipmentsView(IsolationMainVM mainVM, IBuildingElement elementSelected)
        {
            InitializeComponent();
            DataContext = new LoadedMeasurementsForEquipmentsVM(mainVM, elementSelected);
            if (this.ViewModel != null)
            {
                // All delegates are assigned in the constructor, before the window can be shown,
                // so they are in place for any command the view model runs later.
                this.ViewModel.DownloadMeasurementsAction = DownloadMeasurementsDlg;
                this.ViewModel.GetDl5OrDodlFile = GetDl5OrDodlFileDlg;
                this.ViewModel.SelectDocuments = SelectDocuments;
                if (this.ViewModel != null)
                {
                    this.ViewModel.SelectSessions = SelectSessions;
                }
            }
        }

        private void SelectSessions(IEnumerable<NsMisuraViewWithType> selSessions)
        {
            // Clearing first makes each call replace the selection rather than add to it; an empty
            // sequence leaves no rows selected.
            GridViewMisurazioni.SelectedItems.Clear();
            foreach (var selSess in selSessions)
            {
                GridViewMisurazioni.SelectedItems.Add(selSess);
            }
        }

        private void SelectDocuments(IEnumerable<NsDocument> selDocs)
        {
            // Same replace-not-merge rule as SelectSessions, applied to documents in the same
            // grid.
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
            // The measurements dialog is modal and owned by the window that hosts this view. Only
            // a true result passes its RoomMeasurements2 to UpdateMeasurements and returns true;
            // cancel or close returns false and leaves the measurements unchanged.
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
                var fileSelected = Utility.GetOpenPath("",lastFolder, "dodl", header, filter, true, allowFolders);
                if (fileSelected?.Count > 0)
                {
                    ret.Files.AddRange(fileSelected);
                    // LastFile holds the folder of the first pick, so folder\a.dodl gives folder.
                    ret.LastFile = System.IO.Path.GetDirectoryName(fileSelected[0]);
                }
            }
            catch (Exception e)
            {
                // Failures from loading the strings or showing the picker are logged, and the
                // result built so far is returned instead of rethrowing.
                _log.Log.Error(e);
            }
            return ret;
        }






        /// <summary>
        /// Runs after construction, so every delegate set above is already available when the
        /// refresh happens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel?.RefreshSelectedElements();
        }
    }
}
