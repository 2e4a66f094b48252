using System.Windows;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.View;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>s2-audit-env13: the automatic search of a source (ConfRicercaSorgentiAutoVM with its band thresholds) from the Operations menu.</summary>
    public partial class MainWindowViewModel
    {
        private RelayCommand _ricercaSorgentiAutoCommand;

        /// <summary>
        /// A source found in the selected measurement by the thresholds of its settings (on the level, or per band of a
        /// spectrum), added to the project; when none is found the user is told.
        /// </summary>
        public RelayCommand RicercaSorgentiAutoCommand => _ricercaSorgentiAutoCommand ??= new RelayCommand(_ =>
        {
            var misura = MisuraSelected;
            if (misura.MainTimeHistory == null || misura.MainTimeHistory.Count == 0)
                misura.LoadTimeHistory();
            var parametri = new SourceParameters
            {
                SorgenteName = $"{misura.Name} {CurrentProject.Sorgenti.Count + 1}",
                MisuraPrincipale = misura.Metadata?.parameter ?? misura.Name,
                MisuraPrincipaleCaricata = misura.MainTimeHistory
            };
            var vm = new ConfRicercaSorgentiAutoVM(this, parametri, (misura.Metadata as OctaveMeasureDoc)?.bands ?? []);
            if (new OkCancelWindow { Content = new ConfRicercaSorgentiAutoControl(), DataContext = vm }.ShowDialog(Application.Current.MainWindow, this) != true)
                return;
            var sorgente = vm.Cerca(misura.Document?.Id);
            if (sorgente?.Intervalli.Count > 0)
                AggiungiSorgente(sorgente);
            else
                ShowInfo(ResourceDictionaries.Utility.LoadString("NessunaSorgenteTrovata"));
        }, _ => CurrentProject != null && MisuraSelected != null);
    }
}
