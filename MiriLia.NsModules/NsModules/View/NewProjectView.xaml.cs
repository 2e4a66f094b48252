/*
 * The view model calls back into this window for its dialogs, each of them owned by this window. A
 * cancelled cloud dialog yields an empty dictionary, and a cancelled CSV import yields null.
 * Closing the window, whether by OK or not, runs the view model's PreviewClosedCommand.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// The new-project dialog over NewProjectVM: it gives the view model its dialogs (cloud sessions,
    /// measurement files, CSV import) and keeps its settings when it closes.
    /// </summary>
    public partial class NewProjectView : ResourceDictionaries.View.OkCancelWindow
    {
        public NewProjectView(NewProjectVM vm)
        {
            InitializeComponent();
            DataContext = vm;
            vm.GetMisurazioni = GetMisurazioni;
            vm.GetDl5OrDodlFile = GetDl5OrDodlFile;
            vm.GetMisurazioniFromCsv = GetMisurazioniFromCsv;
        }

        private NewProjectVM VM => (NewProjectVM)DataContext;

        /// <summary>The cloud sessions the user downloads (fromFile: after uploading a .dl5 file).</summary>
        private ConcurrentDictionary<string, Dl5> GetMisurazioni(bool fromFile)
        {
            // The view model is passed as the dialog's parent. When fromFile is set, the dialog's
            // OK uploads a .dl5 file before downloading.
            var dlg = new NoiseStudioView(VM.MainVM, fromFile, VM);
            return dlg.ShowDialog(this).GetValueOrDefault() ? dlg.Misurazioni : new ConcurrentDictionary<string, Dl5>();
        }

        private Dl5OrDodlFiles GetDl5OrDodlFile(string dir, string lastFile)
        {
            // The last file picked becomes LastFile, which the view model can pass back as
            // lastFile next time; if nothing is picked it is null.
            var files = ResourceDictionaries.Utility.GetOpenPath(lastFile, dir, "dl5", string.Empty, "Measurements (*.dl5;*.dodl;*.wav)|*.dl5;*.dodl;*.wav", true);
            return new Dl5OrDodlFiles { Files = files, LastFile = files.LastOrDefault() };
        }

        private ImportCsvParameters GetMisurazioniFromCsv()
        {
            var dlg = new ImportCsvView();
            return dlg.ShowDialog(this).GetValueOrDefault() ? ((ImportCsvVM)dlg.DataContext).Parameters : null;
        }

        private void ListDl5_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is cleared and refilled in full, so ElementiSelected matches the current
            // selection instead of accumulating.
            VM.ElementiSelected.Clear();
            foreach (Dl5 dl5 in ListDl5.SelectedItems)
                VM.ElementiSelected.Add(dl5);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            VM.PreviewClosedCommand.Execute(null);
        }
    }
}
