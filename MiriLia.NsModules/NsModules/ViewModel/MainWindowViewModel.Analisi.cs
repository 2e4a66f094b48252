using System.Windows;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.View;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The members of the environment program's analysis screens (issue 13).</summary>
    public partial class MainWindowViewModel
    {
        private TabReportVM _tabReport;
        private RelayCommand _periodoMaggiorRumoreCommand;
        private RelayCommand _ldenCommand;
        private RelayCommand _livelliAmbientaliCommand;

        /// <summary>The report tab.</summary>
        public TabReportVM TabReport => _tabReport ??= new TabReportVM(this);

        private List<FasciaOraria> FasceDiRiferimento => CurrentProject?.Config?.NormativaDiRiferimento?.FasceOrarie ?? [];

        /// <summary>The most disturbing hour of each time slot and day of the selected measurement.</summary>
        public RelayCommand PeriodoMaggiorRumoreCommand => _periodoMaggiorRumoreCommand ??= new RelayCommand(_ =>
            MostraAnalisi(new PeriodoMaggiorDisturboControl
            {
                DataContext = new PeriodoMaggiorRumoreVM(this, MisuraSelezionataCaricata().Name, MisuraSelected.MainTimeHistory, TimeSpan.FromHours(1), FasceDiRiferimento)
            }), _ => MisuraSelected != null);

        /// <summary>The Lden of each source of the project over the selected measurement.</summary>
        public RelayCommand LdenCommand => _ldenCommand ??= new RelayCommand(_ =>
        {
            var misura = MisuraSelezionataCaricata();
            MostraAnalisi(new LdenControl
            {
                DataContext = new LdenVM(this, misura.Id, misura.MainTimeHistory, CurrentProject.Sorgenti.Select(s => s.Sorgente),
                    FasceDiRiferimento, misura.Intervallo, [])
            });
        }, _ => MisuraSelected != null && CurrentProject != null);

        /// <summary>The environmental and corrected levels of each source of the project over the selected measurement.</summary>
        public RelayCommand LivelliAmbientaliCommand => _livelliAmbientaliCommand ??= new RelayCommand(_ =>
        {
            var misura = MisuraSelezionataCaricata();
            var vm = new AnalisiLivelliAmbientaliVM(this);
            vm.Calcola(CurrentProject.Sorgenti.Select(s => s.Sorgente), misura.Metadata, misura.MainTimeHistory,
                CurrentProject.Config.NormativaDiRiferimento ?? new Normativa(), [], true);
            MostraAnalisi(new TabNoisePollutionControl { DataContext = vm });
        }, _ => MisuraSelected != null && CurrentProject != null);

        private Model.Misura MisuraSelezionataCaricata()
        {
            if (MisuraSelected.MainTimeHistory == null || MisuraSelected.MainTimeHistory.Count == 0)
                MisuraSelected.LoadTimeHistory();
            return MisuraSelected;
        }

        private void MostraAnalisi(FrameworkElement contenuto) =>
            new OkCancelWindow { Content = contenuto, DataContext = contenuto.DataContext }.Show(Application.Current.MainWindow);
    }
}
