using System.Windows;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.View;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The sources screens of the environment program: events table, summaries, source operations.</summary>
    public partial class MainWindowViewModel
    {
        private RelayCommand _tabellaEventiCommand;
        private RelayCommand _riassuntoSorgentiCommand;
        private RelayCommand _riassuntoSorgentiPerPeriodoCommand;

        private RelayCommand _selezionaSorgentiCommand;
        private RelayCommand _unisciSorgentiCommand;

        /// <summary>The source given (an NsSorgente, else the one selected) in its editor, with its events table and LAeq,TR; the window's owner is the main window.</summary>
        public RelayCommand TabellaEventiCommand => _tabellaEventiCommand ??= new RelayCommand(p =>
        {
            var sorgente = p as NsSorgente ?? Sorgente;
            new OkCancelWindow { Content = new SorgenteControl { Sorgente = sorgente }, Title = sorgente.Name }.Show(Application.Current.MainWindow);
        }, p => (p as NsSorgente ?? Sorgente) != null && CurrentProject != null);

        /// <summary>The sources the active view shows, chosen in the SelectSourcesView dialog.</summary>
        public RelayCommand SelezionaSorgentiCommand => _selezionaSorgentiCommand ??= new RelayCommand(_ =>
        {
            if (!(CurrentProject?.Sorgenti.Count > 0) || VistaAttiva == null)
                return;
            var vm = new SelectSourcesVM(Sorgente, CurrentProject.Sorgenti, TabRisultati.SorgentiDisponibili, false);
            if (new SelectSourcesView(vm).ShowDialog(Application.Current.MainWindow, this) != true)
                return;
            VistaAttiva.SorgentiAssociate.Clear();
            VistaAttiva.SorgentiAssociate.AddRange(vm.ElementiSelected.Select(s => s.Id));
            TabRisultati.SetSorgentiDisponibili();
            LoadSorgentiAssociate();
        });

        /// <summary>A new source, named in the SelectSourcesView dialog, active whenever one of the sources chosen there is.</summary>
        public RelayCommand UnisciSorgentiCommand => _unisciSorgentiCommand ??= new RelayCommand(_ =>
        {
            if (!(CurrentProject?.Sorgenti.Count > 1))
                return;
            var vm = new SelectSourcesVM(Sorgente, CurrentProject.Sorgenti, TabRisultati.SorgentiDisponibili, true);
            if (new SelectSourcesView(vm).ShowDialog(Application.Current.MainWindow, this) != true)
                return;
            var unita = new Db.Sorgente
            {
                Id = Guid.NewGuid().ToString(),
                Name = vm.NomeRaggruppato,
                Intervalli = IntervalloDateTime.MergeIntervalli(vm.ElementiSelected.SelectMany(s => s.Sorgente.Intervalli).ToList(), [], false).ToList()
            };
            AggiungiSorgente(unita);
        });

        private RelayCommand _reportCommand;

        /// <summary>The project's report in a tab of the views (on a Word template when the parameter is "Template"), with the report's toolbar: opened once, then made active.</summary>
        public RelayCommand ReportCommand => _reportCommand ??= new RelayCommand(p =>
        {
            if (CurrentProject == null)
                return;
            var tipo = "Template".Equals(p) ? TreeViewItemType.ReportTemplate : TreeViewItemType.ReportBasic;
            var vista = TabViste2.FirstOrDefault(v => v.VistaType == tipo);
            if (vista == null)
            {
                vista = tipo == TreeViewItemType.ReportTemplate ? new NsVistaReportTemplate() : new NsVistaReport();
                (vista.Id, vista.Name, vista.Parent) = (Guid.NewGuid().ToString(), $"Report {CurrentProject.Name}", CurrentProject);
                // The main window's new tab shows the report's toolbar (its export into a Word template) in place of a plot.
                if (NuovoTabPlot?.Invoke(vista)?.Parent is System.Windows.Controls.ContentControl tab)
                    tab.Content = new ToolbarReportControl { DataContext = this };
                TabViste2.Add(vista);
            }
            VistaAttiva2 = vista;
        });

        /// <summary>Adds the source to the project open and to the sources of the results panel.</summary>
        public void AggiungiSorgente(Db.Sorgente sorgente)
        {
            CurrentProject.Sorgenti.Add(new NsSorgente(sorgente, CurrentProject, false));
            CurrentProject.Status = ModifyStatus.Modified;
            TabRisultati.SetSorgentiDisponibili();
        }

        /// <summary>The summary of the levels of the project's sources.</summary>
        public RelayCommand RiassuntoSorgentiCommand => _riassuntoSorgentiCommand ??= new RelayCommand(_ =>
            MostraRiassunto(false));

        /// <summary>The summary of the levels of the project's sources period by period.</summary>
        public RelayCommand RiassuntoSorgentiPerPeriodoCommand => _riassuntoSorgentiPerPeriodoCommand ??= new RelayCommand(_ =>
            MostraRiassunto(true));

        private void MostraRiassunto(bool perPeriodo)
        {
            if (CurrentProject != null)
                new RiassuntoSorgentiView(this, perPeriodo).ShowDialog(Application.Current.MainWindow, this);
        }

        /// <summary>
        /// Draws the series: in a new view named nome (a new tab of the main window, with the first series
        /// waiting to be loaded in it), or over the plot of the active view.
        /// </summary>
        public void MostraSerie(List<TimeHistory> serie, bool nuovaVista, string nome)
        {
            if (serie.Count == 0)
                return;
            var plot = VistaAttiva2?.CurrentPlot as IPlotter ?? Plot?.ScottPlott;
            if (nuovaVista)
            {
                var vista = new NsVista { Id = Guid.NewGuid().ToString(), Name = nome, Parent = CurrentProject };
                var window = NuovoTabPlot?.Invoke(vista) ?? new MainPlotControl { DataContext = this };
                Plots[vista.Id] = Plot = new PlotVM(this, new ScottPlotMisura(window.MainPlot, window), Db.ModulesEnum.NS3);
                vista.CurrentPlot = plot = Plot.ScottPlott;
                CreateAndAddNewVista(vista, serie[0], true);
            }
            var um = VistaAttiva?.UnitàDiMisura ?? Db.UnitàDiMisura.dB;
            for (int i = 0; i < serie.Count; i++)
                plot?.TimeHistory(serie[i], Guid.NewGuid().ToString(), serie[i].Name, new List<Db.Cursor>(), serie[i].Period, um, clear: nuovaVista && i == 0);
        }
    }
}
