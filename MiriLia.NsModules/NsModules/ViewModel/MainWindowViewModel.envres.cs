using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.View;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The members of the main view model that the project tree and the results panel use (issue 12 point 3).</summary>
    public partial class MainWindowViewModel
    {
        private TabProjectRisultatiVM _tabRisultati;
        private PlotTableVM _plotTable;
        private bool _isTableView;
        private bool _showImpulse;
        private NsSorgente _sorgente;

        /// <summary>The results panel: the views, measurements, sources and statistics of the projects open.</summary>
        public TabProjectRisultatiVM TabRisultati => _tabRisultati ??= new TabProjectRisultatiVM(this);

        /// <summary>The plotter of the active tab (a statistics plot for a statistics tab), null when none.</summary>
        public object TagTabAttiva => VistaAttiva2?.CurrentPlot;

        /// <summary>Set by the main window: a new tab for the view given, with the plot control it shows.</summary>
        public Func<NsVistaBase, MainPlotControl> NuovoTabPlot { get; set; }

        /// <summary>True when the active view shows its measurements as a table (View menu).</summary>
        public bool IsTableView
        {
            get => _isTableView;
            set { _isTableView = value; OnPropertyChanged(nameof(IsTableView)); if (value) PlotTable.SetTable(null); }
        }

        /// <summary>The table of the values of the measurements the active view shows.</summary>
        public PlotTableVM PlotTable => _plotTable ??= new PlotTableVM(this);

        /// <summary>The source selected in the results panel.</summary>
        public NsSorgente Sorgente { get => _sorgente; set { _sorgente = value; OnPropertyChanged(nameof(Sorgente)); } }

        /// <summary>Shows (true) or hides the impulses of the selected document on the plot of the active view.</summary>
        public bool ShowImpulse
        {
            get => _showImpulse;
            set
            {
                _showImpulse = value;
                var impulsi = SelectedDocument?.SorgenteImpulsi;
                if (impulsi != null && Plot?.ScottPlott != null)
                {
                    if (value)
                        Plot.ScottPlott.HilightTimeHistory(impulsi, false);
                    else
                        Plot.ScottPlott.ClearHighlight(impulsi.Id, true);
                }
                OnPropertyChanged(nameof(ShowImpulse));
            }
        }

        /// <summary>
        /// Loads misura into the active view (its samples are read first when it has none) and draws it on the
        /// view's plot, clearing the plot first when clear.
        /// </summary>
        public void LoadMisura(Misura misura, bool clear, bool offsetZero)
        {
            if (VistaAttiva == null)
                return;
            if (misura.MainTimeHistory == null || misura.MainTimeHistory.Count == 0)
                misura.LoadTimeHistory();
            if (!VistaAttiva.MisureAssociate.Any(m => m.Id == misura.Id))
                VistaAttiva.MisureAssociate.Add(misura);
            MisuraMap ??= new NsMisuraView(misura, TabRisultati, true);
            if (misura.MainTimeHistory?.Count > 0)
                Plot?.ScottPlott?.TimeHistory(misura.MainTimeHistory, misura.Id, misura.Name, new List<Cursor>(), misura.MainTimeHistory.Period,
                    VistaAttiva.UnitàDiMisura, clear, misura.Color.A == 0 ? (System.Drawing.Color?)null : misura.Color, lineWeight: Math.Max(1, misura.LineWeight), offsetZero: offsetZero);
        }

        /// <summary>Highlights on the plot of the active view the sources the view is associated with.</summary>
        public void LoadSorgentiAssociate()
        {
            if (VistaAttiva == null || CurrentProject == null || Plot?.ScottPlott == null)
                return;
            foreach (var sorgente in CurrentProject.Sorgenti.Where(s => VistaAttiva.SorgentiAssociate.Contains(s.Id)))
                Plot.ScottPlott.HilightTimeHistory(sorgente, false);
        }

        /// <summary>
        /// Opens a statistics tab of project with the results given, drawn by the plot their type asks for
        /// (distributions, percentiles and per-period profiles as class curves).
        /// </summary>
        public void TabStatistica(List<AnalisiStatisticaResult> statistiche, NsProject project, ConfAnalisiStatisticaVM.ConfStatisticaType statisticaType = ConfAnalisiStatisticaVM.ConfStatisticaType.Std)
        {
            var vista = new NsVistaStatistica(statistiche, project)
            {
                Id = Guid.NewGuid().ToString(),
                Name = string.Join(", ", statistiche.Select(s => s.Name)),
                Parent = project,
            };
            var window = NuovoTabPlot?.Invoke(vista) ?? new MainPlotControl { DataContext = this };
            vista.CurrentPlot = NuovoPlotStatistica(vista, window, statistiche, statisticaType);
            TabViste2.Add(vista);
            VistaAttiva2 = vista;
        }

        private RelayCommand _annullaCommand;

        /// <summary>Undoes the last show or hide of a measurement in a view (the results panel's undo), redrawing the view.</summary>
        public RelayCommand AnnullaCommand => _annullaCommand ??= new RelayCommand(_ =>
        {
            var vista = VistaAttiva;
            var prima = vista?.MisureAssociate.ToList() ?? new List<Misura>();
            UndoCommands.Pop().Undo();
            if (vista != null)
            {
                foreach (var tolta in prima.Except(vista.MisureAssociate))
                    Plot?.ShowHideMisura(tolta, false);
                foreach (var aggiunta in vista.MisureAssociate.Except(prima))
                    LoadMisura(aggiunta, false, true);
            }
            TabRisultati.SelectedMisuraChanged();
        }, _ => UndoCommands.Count > 0);
    }
}
