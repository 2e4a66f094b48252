using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.View;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The members of the main view model that the project tree and the results panel use.</summary>
    public partial class MainWindowViewModel
    {
        private TabProjectRisultatiVM _tabRisultati;
        private PlotTableVM _plotTable;
        private bool _isTableView;
        private bool _showImpulse;
        private NsSorgente _sorgente;

        /// <summary>
        /// The results panel: the views, measurements, sources and statistics of the projects open; another item chosen
        /// there takes the highlight off the other sources highlighted on the plot (their Show).
        /// </summary>
        public TabProjectRisultatiVM TabRisultati => _tabRisultati ??= new TabProjectRisultatiVM(this)
        {
            ClearHilightCursorsAction = () => _tabRisultati.SorgentiDisponibili.Where(s => s.Show && s != _tabRisultati.RisultatiSelected).ToList().ForEach(s => s.Show = false)
        };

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
        /// Loads misura into the active view and draws it (its samples are read first when it has none) on the
        /// view's plot, clearing the plot first when clear (a series hidden before is shown again; the running Leq
        /// between the cursors is read again between the cursors where they are now).
        /// </summary>
        public void LoadMisura(Misura misura, bool clear, bool offsetZero)
        {
            if (VistaAttiva == null)
                return;
            if (!VistaAttiva.MisureAssociate.Any(m => m.Id == misura.Id))
                VistaAttiva.MisureAssociate.Add(misura);
            MisuraMap ??= new NsMisuraView(misura, TabRisultati, true);
            if (!clear && misura.ItemType != TreeViewItemType.CURSORI && Plot?.ScottPlott is ScottPlotBase plot && plot.Signals.ContainsKey(misura.Id))
                Plot.ShowHideMisura(misura, true);
            else if (Plot?.ScottPlott != null)
                Disegna(Plot.ScottPlott, misura, VistaAttiva.UnitàDiMisura, clear, offsetZero);
        }

        private static void Disegna(IPlotter plot, Misura misura, UnitàDiMisura um, bool clear, bool offsetZero)
        {
            // A band profile or a running Leq has no series stored: it is read from its original (between the plot's outer
            // vertical cursors for the running Leq between the cursors, each time it is drawn).
            var cursori = misura.ItemType == TreeViewItemType.CURSORI && plot is ScottPlotBase p && p.VerticalCursors.Count > 1 ? p.VerticalCursors.Values.Select(c => DateTime.FromOADate(c.X)).ToList() : null;
            if ((cursori != null || misura.MainTimeHistory == null || misura.MainTimeHistory.Count == 0) && misura.MisuraOriginal != null)
                misura.MainTimeHistory = TimeSerie.GetTimeHistoryDerivata(misura.SpectralOriginal ?? misura.MisuraOriginal.Metadata, misura.MisuraOriginal.Name,
                    misura.SpectralOriginal != null ? misura.SpectralOriginalBand : null, cursori == null ? null : new IntervalloDateTime(cursori.Min(), cursori.Max()));
            if (misura.MainTimeHistory == null || misura.MainTimeHistory.Count == 0)
                misura.LoadTimeHistory();
            if (misura.MainTimeHistory?.Count > 0)
                plot.TimeHistory(misura.MainTimeHistory, misura.Id, misura.Name, new List<Cursor>(), misura.MainTimeHistory.Period,
                    um, clear, misura.Color.A == 0 ? (System.Drawing.Color?)null : misura.Color, lineWeight: Math.Max(1, misura.LineWeight), offsetZero: offsetZero);
        }

        /// <summary>
        /// Gives a window of measurements added to the tabs with no plot yet its tab and time-history plot, with the
        /// measurements it shows drawn; it becomes the plot open.
        /// </summary>
        public void CreaPlotVista(NsVistaBase vistaBase)
        {
            if (vistaBase is not NsVista vista || vista.CurrentPlot != null)
                return;
            var window = NuovoTabPlot?.Invoke(vista) ?? new MainPlotControl { DataContext = this };
            var plot = new PlotVM(this, new ScottPlotMisura(window.MainPlot, window, vista.FirstMisuraAssociata?.Document?.Id ?? string.Empty), ModulesEnum.NS3);
            Plots[vista.Id] = plot;
            Plot = plot;
            vista.CurrentPlot = plot.ScottPlott;
            foreach (var misura in vista.MisureAssociate)
                Disegna(plot.ScottPlott, misura, vista.UnitàDiMisura, false, true);
        }

        /// <summary>Highlights on the plot of the active view the sources the view is associated with.</summary>
        public void LoadSorgentiAssociate()
        {
            if (VistaAttiva == null || CurrentProject == null || Plot?.ScottPlott == null)
                return;
            foreach (var sorgente in CurrentProject.Sorgenti.Where(s => VistaAttiva.SorgentiAssociate.Contains(s.Id)))
                Plot.ScottPlott.HilightTimeHistory(sorgente, false);
            // The bar of the sources under the colour map, drawn once the control that asks for this has taken it (SpectralColorMapControl.PlotSorgentiControl_Loaded).
            var sorgenti = CurrentProject.Sorgenti.Where(s => VistaAttiva.SorgentiAssociate.Contains(s.Id)).ToDictionary(s => s.Id);
            System.Windows.Application.Current?.Dispatcher.InvokeAsync(() => ComandiSorgenti.DrawSorgentiAction?.Invoke(sorgenti, VistaAttiva?.IntervalloTempo, true));
            // The impulse series' colour goes back to the document, where SetSorgentiDisponibili reads it.
            TabRisultati.SorgentiDrawn(sorgenti);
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

        /// <summary>
        /// Opens a new analysis window of the measurement's project on misura (the tree's double click): its
        /// time history drawn in a new tab, the results panel showing the window.
        /// </summary>
        public void ApriVista(Misura misura)
        {
            if (misura.Project == null)
                return;
            var aperta = TabViste2.OfType<NsVista>().FirstOrDefault(v => v.MisureAssociate.Contains(misura));
            if (aperta != null)
            {
                SelezionaVista(aperta);
                return;
            }
            CurrentProject = misura.Project;
            SelectedDocument = misura.Document;
            MisuraSelected = misura;
            var vista = new NsVista { Id = Guid.NewGuid().ToString(), Name = misura.Name, UnitàDiMisura = UnitàDiMisura.dB };
            TabRisultati.AddVista(misura.Name, vista.Id, vista);
            AttivaTab(vista);
            CreaPlotVista(vista);
            LoadMisura(misura, false, true);
            TabRisultati.SetSorgentiDisponibili();
            TabRisultati.SelectedMisuraChanged(vista);
        }

        /// <summary>The tab of vista was chosen: it becomes the active window, with its plot, cursors and results.</summary>
        public void SelezionaVista(NsVistaBase vista)
        {
            if (vista == null || ReferenceEquals(vista, VistaAttiva2) && Plot == Plots.GetValueOrDefault(vista.Id))
                return;
            VistaAttiva2 = vista;
            if (Plots.TryGetValue(vista.Id, out var plot))
                Plot = plot;
            if (vista is NsVista nsVista)
            {
                TabCursori.AggiornaCursori(nsVista);
                TabRisultati.SetSorgentiDisponibili();
                TabRisultati.SelectedMisuraChanged(nsVista);
            }
            else
                TabRisultati.ViewTabStatistiche(vista.CurrentPlot);
            if (IsTableView)
                PlotTable.SetTable(null);
        }

        private RelayCommand _proprietàStatisticaCommand;

        /// <summary>Asks the look (opacity, line weight) of the statistic drawn given (an NsStatisticaView) and redraws the statistics plot with it.</summary>
        public RelayCommand ProprietàStatisticaCommand => _proprietàStatisticaCommand ??= new RelayCommand(p =>
        {
            var view = new ProprietaStatisticaView(new ProprietàStatisticaVisualizzataVM(this, (NsStatisticaView)p));
            if (view.ShowDialog(System.Windows.Application.Current.MainWindow, this).GetValueOrDefault())
                (TagTabAttiva as ScottPlotStatistic)?.Refresh();
        }, p => p is NsStatisticaView);

        /// <summary>The element chosen in the project tree: it becomes the selection, with its project, document and measurement.</summary>
        public void SelezionaElemento(object elemento)
        {
            SelectedItem = elemento;
            if (elemento is not TreeViewElementBase nodo)
                return;
            if (nodo.Project != null)
                CurrentProject = nodo.Project;
            var documento = nodo is NsProject progetto ? progetto.NsDocs.FirstOrDefault() : nodo.Document;
            if (documento != null)
                SelectedDocument = documento;
            if (nodo is Misura misura)
                MisuraSelected = misura;
        }
    }
}
