using System.Linq;
using System.Windows;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// The application settings dialog over AppSettingsVM: the standards, the territorial classes and
    /// the time bands of the one selected, each band (with its limit per class) edited in FasciaOrariaView.
    /// </summary>
    public partial class AppSettingsView : ResourceDictionaries.View.OkCancelWindow
    {
        public AppSettingsView(AppSettingsVM vm)
        {
            InitializeComponent();
            DataContext = vm;
            OkCommand = vm.OkCommand;
        }

        private AppSettingsVM VM => (AppSettingsVM)DataContext;

        /// <summary>Edits fascia (a new one when null) among the selected standard's bands; the band edited, or null.</summary>
        private FasciaOraria EditFascia(FasciaOraria fascia)
        {
            var vm = new FasciaOrariaVM(VM.MainVM as MainWindowViewModel, VM.FasceOrarie, VM.IsReadOnly, fascia);
            // One limit for each class of the standard.
            foreach (var classe in VM.ElementoSelected?.ClassiTerritoriali ?? [])
                if (!vm.LimitiDiLegge.Any(l => l.ClassId == classe.Id))
                    vm.LimitiDiLegge.Add(new LimiteDiLegge { ClassId = classe.Id, Classe = classe });
            return new FasciaOrariaView { DataContext = vm }.ShowDialog(this, VM.MainVM).GetValueOrDefault() ? vm.FasciaOraria : null;
        }

        /// <summary>A class added to the standard gets its own id (a project's settings find their class again by it).</summary>
        private void NuovaClasse(object sender, System.Windows.Controls.InitializingNewItemEventArgs e) =>
            ((ClasseTerritoriale)e.NewItem).Id = System.Guid.NewGuid().ToString();

        private void AggiungiFascia_Click(object sender, RoutedEventArgs e)
        {
            if (VM.FasceOrarie != null && EditFascia(null) is FasciaOraria fascia)
            {
                VM.FasceOrarie.Add(fascia);
                ListFasce.Items.Refresh();
            }
        }

        private void ModificaFascia_Click(object sender, RoutedEventArgs e)
        {
            if (ListFasce.SelectedItem is FasciaOraria selected && EditFascia(selected) is FasciaOraria fascia)
            {
                VM.FasceOrarie[VM.FasceOrarie.IndexOf(selected)] = fascia;
                ListFasce.Items.Refresh();
            }
        }

        private void EliminaFascia_Click(object sender, RoutedEventArgs e)
        {
            if (ListFasce.SelectedItem is FasciaOraria selected)
            {
                VM.FasceOrarie.Remove(selected);
                ListFasce.Items.Refresh();
            }
        }
    }
}
