using System.Windows;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.View;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The members of the environment program's analysis screens.</summary>
    public partial class MainWindowViewModel
    {
        private TabReportVM _tabReport;
        private RelayCommand _periodoMaggiorRumoreCommand;
        private RelayCommand _ldenCommand;
        private RelayCommand _livelliAmbientaliCommand;

        /// <summary>The report tab.</summary>
        public TabReportVM TabReport => _tabReport ??= new TabReportVM(this);

        /// <summary>The most disturbing period of each time slot and day of the parameter chosen in its settings.</summary>
        public RelayCommand PeriodoMaggiorRumoreCommand => _periodoMaggiorRumoreCommand ??= new RelayCommand(_ =>
        {
            var vm = new PeriodoMaggiorRumoreVM(this);
            ConfiguraEMostra(vm, new ConfPeriodoMaggiorDisturboControl(), vm.Calcola, new PeriodoMaggiorDisturboControl());
        }, _ => CurrentProject != null);

        /// <summary>The Lden of the sources chosen in its settings over the parameter chosen there.</summary>
        public RelayCommand LdenCommand => _ldenCommand ??= new RelayCommand(_ =>
        {
            var vm = new LdenVM(this);
            ConfiguraEMostra(vm, new LdenConfControl(), vm.Calcola, new LdenControl());
        }, _ => CurrentProject != null);

        /// <summary>The environmental and corrected levels of the sources chosen in its settings over the parameter chosen there.</summary>
        public RelayCommand LivelliAmbientaliCommand => _livelliAmbientaliCommand ??= new RelayCommand(_ =>
        {
            var vm = new AnalisiLivelliAmbientaliVM(this);
            ConfiguraEMostra(vm, new ConfAnalisiLivelliAmbientaliControl(), vm.Calcola, new TabNoisePollutionControl());
        }, _ => CurrentProject != null);

        /// <summary>Shows the settings of an analysis over vm; on OK computes it and shows the result over the same vm.</summary>
        private void ConfiguraEMostra(object vm, FrameworkElement impostazioni, Action calcola, FrameworkElement risultato)
        {
            impostazioni.DataContext = vm;
            if (new OkCancelWindow { Content = impostazioni, DataContext = vm }.ShowDialog(Application.Current.MainWindow, this) != true)
                return;
            calcola();
            risultato.DataContext = vm;
            MostraAnalisi(risultato);
        }

        private void MostraAnalisi(FrameworkElement contenuto) =>
            new OkCancelWindow { Content = contenuto, DataContext = contenuto.DataContext }.Show(Application.Current.MainWindow);
    }
}
