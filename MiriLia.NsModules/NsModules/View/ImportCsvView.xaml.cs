using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// The CSV import dialog over ImportCsvVM: the user picks the file, how to read it and the columns to import.
    /// </summary>
    public partial class ImportCsvView : ResourceDictionaries.View.OkCancelWindow
    {
        public ImportCsvView()
        {
            InitializeComponent();
            DataContext = new ImportCsvVM();
        }

        private ImportCsvVM VM => (ImportCsvVM)DataContext;

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // Only the first path chosen is used. When no path comes back, the current file and
            // columns stay as they are.
            string path = ResourceDictionaries.Utility.GetOpenPath(string.Empty, "csv").FirstOrDefault();
            if (!string.IsNullOrEmpty(path))
            {
                // The file name is set first so the columns are read from the newly chosen file.
                VM.Parameters.FileName = path;
                VM.LeggiColonne();
            }
        }

        private void LeggiColonne_Click(object sender, RoutedEventArgs e)
        {
            VM.LeggiColonne();
        }

        private void ListColonne_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The whole current selection is passed on every change, not just the difference, so
            // the view model's choice always matches the list.
            VM.SetColonneScelte(ListColonne.SelectedItems.Cast<AssociazioneColonna>());
        }
    }
}
