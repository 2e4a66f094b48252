/*
 * Backs the project results panel: it lists the views, statistical analyses, documents, sources
 * and measures of the current project, and opens or activates the matching tabs when an item is
 * chosen. Selection and open commands flow into the main view model, which owns the project, the
 * active view and the plots; this class rebuilds its lists from that state after each change.
 * Source lists and associable measure lists are cached per view id, so switching back to a view
 * can reuse the same objects. MisureAssociate and MisureAssociabili rebuild themselves lazily when
 * empty, and SetMisureAssociate empties the associable list to force that rebuild. Statistic tabs
 * are built on worker threads under a lock.
 */
namespace MiriLia.NsModules.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows.Data;
    using System.Windows.Threading;

    using MiriLia.NsModules.Db;
    using MiriLia.NsModules.Model;
    using MiriLia.NsModules.ResourceDictionaries;
    using MiriLia.NsModules.View;
    using MiriLia.NsUtility;

    using Telerik.Windows.Data;

    using System.Windows;

    /// <summary>
    /// Binding target for the results tab; it also exposes a shared fallback instance built with no
    /// main view model, on which the main-view-model guards below turn most members into no-ops.
    /// </summary>
    public class TabProjectRisultatiVM : MainVMPartBase, IVisualizerMisura
    {
        /// <summary>
        /// Serializes TabStatistica tasks, since OpenVistaStatistica can start several at once, one
        /// per statistic result.
        /// </summary>
        private readonly object _lockTabStatistica = new object();

        /// <summary>
        /// Associable measure lists cached by view id, written by GetMisureAssociabili.
        /// </summary>
        private Dictionary<string, List<NsMisuraView>> _misureAssociate = (new Dictionary<string, List<NsMisuraView>>());

        /// <summary>
        /// Source lists cached by view id, written by SetSorgentiDisponibili and searched by
        /// RefreshSorgente.
        /// </summary>
        private Dictionary<string, List<NsSorgenteView>> _sorgentiDisponibili = (new Dictionary<string, List<NsSorgenteView>>());
        
        RelayCommand _openItemCommand;
        
        /// <summary>
        /// Gate for VisualizzaMisura: it stays false until GetMisureAssociabili first finishes
        /// marking associated measures, and it is false again while that method sets IsChecked, so
        /// calls made in that window do nothing.
        /// </summary>
        private bool _visualizzaMisura;
        
        /// <summary>
        /// Re-entrancy guard: true while SetMisureAssociate runs, so the lazy MisureAssociate
        /// getter does not start a second build.
        /// </summary>
        private bool _settingMisureAssociate;
        
        private Dictionary<string, List<NsCursor>> _cursori = new Dictionary<string, List<NsCursor>>();

        public bool OpenNewVista { get; set; } = true;

        #region Lazy definition
        /// <summary>
        /// Built on first read with a null main view model, so it can serve as a design-time or
        /// binding fallback without a running application.
        /// </summary>
        private static readonly Lazy<TabProjectRisultatiVM> _instance = new Lazy<TabProjectRisultatiVM>(() => new TabProjectRisultatiVM(null));

        public static TabProjectRisultatiVM FallbackValue => _instance.Value;
        #endregion


        public TabProjectRisultatiVM(MainWindowViewModel mainVm) : base(mainVm)
        {
            this.ComandiAnalisi = new AnalisiCommands(mainVm);
            this.ComandiMisure = new MisureCommands(mainVm);
            this.ComandiViste = new VisteCommand(mainVm);
        }

        public AnalisiCommands ComandiAnalisi { get; set; }

        public MisureCommands ComandiMisure { get; set; }

        public VisteCommand ComandiViste { get; set; }

        public List<NsSorgenteView> SorgentiDisponibili => _disponibili;

        /// <summary>
        /// Created on first read and always executable.
        /// </summary>
        public RelayCommand OpenItemCommand
        {
            get
            {
                if (_openItemCommand == null)
                {
                    _openItemCommand = new RelayCommand(OpenItemCommand_Execute, obj => true);
                }

                return _openItemCommand;
            }
        }

        /// <summary>
        /// Chooses the action by the runtime type of the clicked item; other types are ignored, and
        /// any exception is logged rather than passed to the UI.
        /// </summary>
        private void OpenItemCommand_Execute(object obj)
        {
            BaseLogged.log.Debug("OpenItemCommand_ExecuteBegin");
            try
            {
                if (obj is NsAnalisiStatisticaView nsAnalisi)
                {
                    OpenVistaStatistica(nsAnalisi);
                }
                else if (obj is NsVista vista)
                {
                    // Pending series are cleared before a standard view opens.
                    this.MainVM.SerieDaCaricare.Clear();
                    OpenVistaStandard(vista);
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }

            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Sources must be rebuilt first, because SetMisureAssociate and the bindings it notifies
        /// read the active view's state.
        /// </summary>
        internal void TabChanged(NsVista vista = null)
        {
            BaseLogged.log.Debug("Begin");
            SetSorgentiDisponibili();

            SetMisureAssociate(vista);
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Matches by id in the current source list and clears both visibility flags; an unknown id
        /// does nothing.
        /// </summary>
        internal void HideInView(NsSorgente s)
        {
            var d = SorgentiDisponibili.FirstOrDefault(sd => sd.Id == s.Id);

            if (d != null)
            {
                d.Maschera = false;
                d.Show = false;
            }
        }

        /// <summary>
        /// The list currently exposed by SorgentiDisponibili; SetSorgentiDisponibili replaces it on
        /// every call, sometimes with the cached instance for the active view.
        /// </summary>
        private List<NsSorgenteView> _disponibili = (new List<NsSorgenteView>());

        /// <summary>
        /// Runs only for a view that is not yet open as a tab; an already open view is left as is.
        /// </summary>
        private void OpenVistaStandard(NsVista vista)
        {
            if (vista != null && this.MainVM.TabViste2.FirstOrDefault(v => v.Id == vista.Id) is null)
            {
                this.MainVM.CurrentProject = vista.Project;
                this.MainVM.BusyMessage = Utility.LoadString("CaricamentoMisura");
                // The busy state is switched on here and not switched off in this method.
                this.MainVM.IsBusy = true;
                this.MainVM.AttivaTab(vista);
                // InVista is first reset on every source and then set only for the ids in the
                // view's SorgentiAssociate, so flags left over from the previous view are cleared.
                this.SorgentiDisponibili.ForEach(sd => sd.InVista = false);
                this.SorgentiDisponibili.Where(s => vista.SorgentiAssociate.Contains(s.Id)).ToList().ForEach(sa => sa.InVista = true);
                this.SelectedMisuraChanged(vista);
            }
        }

        /// <summary>
        /// Opens one statistic tab per result not yet shown in any open statistic tab. For example,
        /// with percentiles A and B and a tab already showing A, only B gets a new tab.
        /// </summary>
        private void OpenVistaStatistica(NsAnalisiStatisticaView analisi)
        {
            var tabStatistiche = this.MainVM.TabViste2.Where(v => v is NsVistaStatistica).Select(vs => vs as NsVistaStatistica);
            // Holds one sequence of statistic ids per open statistic tab.
            var idStatisticheCreate = tabStatistiche.Select(ov => ov.Statistiche.Select(s => s.Id)).ToList();
            // The distribution is opened only together with the cumulative probabilities. The code
            // appends to the result of Copy(), not to analisi.Distribuzione itself.
            var probabilità = analisi.Distribuzione.Copy();

            if (analisi.ProbabilitàCumulativa != null)
            {
                var ids = analisi.ProbabilitàCumulativa.Select(pc => pc.Id).ToList();
                
                // The combined distribution and cumulative tab is skipped if any of its cumulative
                // ids already appears in an open tab.
                if (idStatisticheCreate.FirstOrDefault(idstat => idstat.FirstOrDefault(id => ids.Contains(id)) != null) is null)
                {
                    probabilità.AddRange(analisi.ProbabilitàCumulativa);
                    TabStatistica(probabilità, analisi, ConfAnalisiStatisticaVM.ConfStatisticaType.Std);
                }
            }

            if (analisi.CalcoloPercentili != null)
            {
                foreach (var p in analisi.CalcoloPercentili)
                {
                    if (idStatisticheCreate.FirstOrDefault(idstat => idstat.FirstOrDefault(id => id == p.Id) != null) is null)
                    {
                        TabStatistica(new List<AnalisiStatisticaResult>() { p }, analisi, ConfAnalisiStatisticaVM.ConfStatisticaType.Std);
                    }
                }
            }

            if (analisi.DistribuzioniTemporali != null)
            {
                foreach (var p in analisi.DistribuzioniTemporali)
                {

                    if (idStatisticheCreate.FirstOrDefault(idstat => idstat.FirstOrDefault(id => id == p.Id) != null) is null)
                    {
                        // Temporal distributions open as time-profile tabs, one per result.
                        TabStatistica(new List<AnalisiStatisticaResult>() { p }, analisi, ConfAnalisiStatisticaVM.ConfStatisticaType.ProfiloTemporale);
                    }
                }
            }

            if (analisi.SpectralStatistics != null)
            {
                // The spectral statistic is checked against the open tabs directly by its single
                // id.
                if (tabStatistiche.FirstOrDefault(ov => ov.Statistiche.FirstOrDefault(s => s.Id == analisi.SpectralStatistics.Id) != null) is null)
                {
                    var type = ConfAnalisiStatisticaVM.ConfStatisticaType.Spectral;

                    // Curve-per-period spectra use the spectral profile layout; every other
                    // spectral type uses the plain spectral one.
                    if (analisi.SpectralStatistics.Type == StatisticType.CurvePerPeriod)
                    {
                        type = ConfAnalisiStatisticaVM.ConfStatisticaType.ProfiloSpectral;
                    }

                    TabStatistica(new() { analisi.SpectralStatistics }, analisi, type);
                }
            }
        }

        /// <summary>
        /// Runs on the thread pool. The wait cursor and the tab creation are marshalled to the UI
        /// thread with a synchronous Invoke. The lock makes tabs requested in a burst get built one
        /// at a time, in the order the tasks acquire it.
        /// </summary>
        private void TabStatistica(List<AnalisiStatisticaResult> probabilità, NsAnalisiStatisticaView analisi, ConfAnalisiStatisticaVM.ConfStatisticaType statisticaType = ConfAnalisiStatisticaVM.ConfStatisticaType.Std) 
        {
           Task.Run(() =>
           {
                Application.Current.Dispatcher.Invoke(() => this.MainVM.ComandiGrafici.WaitCursor(true));

                lock(this._lockTabStatistica)
                {
                    // The owning project is the first one with a document whose id matches the
                    // analysis document. With no match, only the wait cursor is toggled.
                    var project = this.MainVM.ProjectVM.Projects.FirstOrDefault(p => p.NsDocs.FirstOrDefault(d => d.Id == analisi.DocumentId) != null);

                    if (project != null)
                    {
                        Application.Current.Dispatcher.Invoke(() => this.MainVM.TabStatistica(probabilità, project, statisticaType: statisticaType));
                        // This call runs on the worker thread, after the tab has been created on
                        // the UI thread.
                        this.MainVM.TabRisultati.ComandiAnalisi.PlotTabstatistiche(probabilità);

                        // Switches the selected document to the analysis's own document, passing
                        // the measure id from the analysis parameters, only when a different
                        // document is selected.
                        if (this.MainVM.SelectedDocument?.Id != analisi.DocumentId )
                        {
                            this.MainVM.SetSelecteDocument(analisi.DocumentId, analisi.Internal.Parameters.IdMisura);
                        }
                    }
                }

                Application.Current.Dispatcher.Invoke(() => this.MainVM.ComandiGrafici.WaitCursor(false));
            });
        }

        /// <summary>
        /// Copies the drawn colour of the impulse series, as an ARGB integer, onto the selected
        /// document's impulse settings. Only the first source with that name is used, then the
        /// views are refreshed.
        /// </summary>
        internal void SorgentiDrawn(Dictionary<string, NsSorgente> sorgenti)
        {
            foreach (var s in sorgenti.Values)
            {
                if (s.Name == TimeSerie.NAME_SERIE_IMPULSE)
                {
                    this.MainVM.SelectedDocument.Impulsi.Color = s.Color.ToArgb();
                    break;
                }
            }

            this.RefreshViste();
            OnPropertyChanged("SorgentiDisponibili");
        }

        public RadObservableCollection<NsMisuraView> MisureAssociate
        {
            get
            {
                // An empty collection means not yet built. The flag check stops a rebuild from
                // being started while SetMisureAssociate itself is assigning the collection.
                if (this._associate.Count == 0 && !this._settingMisureAssociate)
                {
                    this.SetMisureAssociate();
                }
                return this._associate;
            }
            set
            {
                // A null value is ignored, so the collection is never replaced by null.
                if (value is not null)
                {
                    this._associate = value;
                    this.OnPropertyChanged("MisureAssociate");
                }
            }
        }

        public RadObservableCollection<NsMisuraView> MisureAssociabili
        {
            get
            {
                // Rebuilt whenever empty. SetMisureAssociate assigns an empty collection on
                // purpose, so the next read rebuilds from GetMisureAssociabili.
                if (this._misureAssociabili.Count == 0)
                {
                    this._misureAssociabili = new RadObservableCollection<NsMisuraView>(this.GetMisureAssociabili());
                }

                return this._misureAssociabili;
            }
            set
            {
                this._misureAssociabili = value;
                this.OnPropertyChanged("MisureAssociabili");
            }
        }

        /// <summary>
        /// True when any available source is being edited; false when the list is null or empty.
        /// </summary>
        public bool EditSorgente => this.SorgentiDisponibili?.Any(sd => sd.InEdit) ?? false;

        public object RisultatiSelected
        {
            get => _risultatiSelected;
            set
            {
                // The check compares references, so reselecting the same object does nothing.
                if (_risultatiSelected != value)
                {
                    _risultatiSelected = value;
                    OnPropertyChanged("RisultatiSelected");

                    // A view selection activates the view. A source view selection forwards its
                    // underlying source to the main view model. Highlighted cursors are cleared in
                    // both cases.
                    var selectedVista = value as NsVista;
                    if (selectedVista != null)
                    {
                        RisultatiSelectedVista(selectedVista);
                    }

                    var selectedSorgente = value as NsSorgenteView;
                    if (selectedSorgente != null)
                    {
                        RisultatiSelectedSorgente(selectedSorgente.Internal);
                    }

                    ClearHilightCursors();
                }
            }
        }

        public RadObservableCollection<NsVista> ProjectViste 
        { 
            get
            {
                return _projectViste;
            }
            set
            {
                _projectViste = value;
                this.OnPropertyChanged("ProjectViste");
            }
        } 

        public ObservableCollection<NsAnalisiStatisticaView> AnalisiStatistiche
        {
            get
            {
                return _analisiStatistiche;
            }
            set
            {
                _analisiStatistiche = value;
                OnPropertyChanged("AnalisiStatistiche");
            }
        }

        public ObservableCollection<NsStatisticaView> StatisticheVisualizzate
        {
            get
            {
                return _statisticheVisualizzate;
            }
            set
            {
                _statisticheVisualizzate = value;
                OnPropertyChanged("StatisticheVisualizzate");
            }
        }

        public ObservableCollection<NsDocument> DocumentiDisponibili
        {
            get
            {
                return this._documentiDisponibili;
            }
            set
            {
                this._documentiDisponibili = value;
                this.OnPropertyChanged("DocumentiDisponibili");
            }
        }

        public NsDocument DocumentoSelected
        {
            get
            {
                return this._documentoSelected;
            }
            set
            {
                // The value changes only when the document id differs and a main view model
                // exists. The setter is therefore ignored on the fallback instance, and setting
                // another object with the same id keeps the old one.
                if (this._documentoSelected?.Id != value?.Id && this.MainVM is not null)
                {
                    this._documentoSelected = value;
                    this.OnPropertyChanged("DocumentoSelected");
                    this.MainVM.SelectedItem = this._documentoSelected;
                }
            }
        }

        /// <summary>
        /// Refreshes every listed view, rebuilds the source list, then reselects the active view.
        /// The reselection can change the current project and activate a tab.
        /// </summary>
        internal void RefreshViste()
        {
            BaseLogged.log.Debug("Begin");
            foreach (var item in ProjectViste)
            {
                item.Refresh();
            }
            SetSorgentiDisponibili();

            if (this.MainVM?.VistaAttiva != null)
            {
                RisultatiSelectedVista(this.MainVM.VistaAttiva);
            }
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Needs both a selected measure and a current project. The new view is taken from
        /// CurrentProject.CurrentVista after the project's AddVista runs, then listed and selected.
        /// </summary>
        internal void AddVista(string name, string idPane, NsVista vista, bool addtoCategory = true)
        {
            if ((this.MainVM?.MisuraSelected is not null) && (this.MainVM.CurrentProject is not null))
            {
                // When addtoCategory is false, a null document is passed instead of the selected
                // one.
                this.MainVM.MisuraSelected.Project.AddVista(this.MainVM.MisuraSelected, name, idPane, vista, addtoCategory ? this.MainVM.SelectedDocument : null);
                this._projectViste.Add(this.MainVM.CurrentProject.CurrentVista);
                this.RisultatiSelected = this.MainVM.CurrentProject.CurrentVista;
                this.RefreshViste();
            }
        }

        internal void AddMisuraToVista(NsVista vista, Misura misura)
        {
            if (this.MainVM?.CurrentProject is not null && this.MainVM.VistaAttiva2 is not null)
            {
                // If the active view is not yet registered in the project, it is added first,
                // without a document category, so the measure has a view to join.
                if (!this.MainVM.CurrentProject.Viste.ContainsKey(this.MainVM.VistaAttiva2.Id))
                {
                    this.AddVista(vista.Name, vista.PaneId, vista, false);
                }

                misura.Project.AddMeasureToVista(misura);

                this.AlignMasterMisura(misura);

                // The search covers top-level measures and their detail entries, so detail
                // measures such as running Leq or frequency profiles can be matched by id.
                var misureAssociabili = this.GetAllMisureAssociabili();

                var nuovaAssociata = misureAssociabili.FirstOrDefault(m => m.Id == misura.Id);
                if (nuovaAssociata != null)
                {
                    // A measure is added only if no associated entry already has its id, which
                    // avoids duplicates in the list.
                    if (this.MisureAssociate.FirstOrDefault(m => m.Id == nuovaAssociata.Misura?.Id) is null)
                    {
                        this.MisureAssociate.Add(nuovaAssociata);
                    }

                    if (nuovaAssociata?.Misura != null)
                    {
                        // The view's measure gets the caller's main time history.
                        nuovaAssociata.Misura.MainTimeHistory = misura.MainTimeHistory;
                    }

                    // The refresh and the cursor update happen only when the measure was found
                    // among the associable ones.
                    this.RefreshViste();
                    this.MainVM.TabCursori.AggiornaCursori(vista);
                }
            }
        }

        /// <summary>
        /// For a derived measure, replaces its entry in the master measure's detail list. The
        /// matching entry is found by the id of MainVM.MisuraSelected, and that object, not the
        /// misura argument, is stored in its place.
        /// </summary>
        private void AlignMasterMisura(Misura misura)
        {
            if (misura.MisuraOriginal != null)
            {
                var missMaster = misura.Document.Misure.FirstOrDefault(m => m.Id == misura.MisuraOriginal.Id);
                if (missMaster is not null)
                {
                    if (missMaster.DettaglioMisure?.Count > 0)
                    {
                        var detM = missMaster.DettaglioMisure.FirstOrDefault(m => m.Id == this.MainVM.MisuraSelected.Id);
                        if (detM is not null)
                        {
                            int index = missMaster.DettaglioMisure.IndexOf(detM);
                            missMaster.DettaglioMisure[index] = this.MainVM.MisuraSelected;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Notifying MisureAssociabili lets bindings read it and trigger a lazy rebuild;
        /// SetMisureAssociate then resets the lists for the given view, or the active one.
        /// </summary>
        internal void SelectedMisuraChanged(NsVista vistaAttivata = null)
        {
            OnPropertyChanged("ProjectViste");
            OnPropertyChanged("SorgentiDisponibili");
            OnPropertyChanged("MisureAssociabili");
            this.SetMisureAssociate(vistaAttivata);
        }

        /// <summary>
        /// Shows or hides a measure in the active view and returns the colour the plot assigns, or
        /// the default colour when the gate is closed, there is no plot, or an exception is logged.
        /// </summary>
        public Color VisualizzaMisura(Misura misura, bool visualizza, bool offsetZero)
        {
            BaseLogged.log.Debug("Begin");
            Color c = default;
            try
            {
                if (this._visualizzaMisura)
                {
                    if (this.MainVM?.CurrentProject is not null && this.MainVM.VistaAttiva is not null)
                    {
                        this.OpenNewVista = false;//disabilito l'apertura di una nuova vista nel caso di misure spettrali da aggiornare , lasciando aggiornare la vista attiva
                        var masm = this.MainVM.VistaAttiva.MisureAssociate.FirstOrDefault(ma => ma.Id == misura.Id);
                        if (visualizza)
                        {
                            // A measure is loaded when it is not yet associated, or when its main
                            // time history exists but is empty. A null history counts as loaded.
                            if (masm is null || misura.MainTimeHistory?.Count == 0)
                            {
                                // The undo entry is pushed before loading, carrying the active
                                // view id and measure id.
                                this.MainVM.UndoCommands.Push(new UndoCommand(new RelayCommand(this.ComandiViste.AddMisuraToVistaUndo), (true, this.MainVM.VistaAttiva.Id, misura.Id)));
                                this.MainVM.LoadMisura(misura, false, offsetZero);
                                this.MainVM.CurrentProject.Status = ModifyStatus.Modified;
                            }
                        }

                        // Hiding applies only to a measure that is currently associated; hiding an
                        // unassociated one changes no associations.
                        if (visualizza == false && masm is not null)
                        {
                            this.MainVM.VistaAttiva.MisureAssociate.Remove(masm);
                            this.SetMisureAssociate();

                            if (this.MainVM.MisuraMap?.Id == masm.Id)
                            {
                                // If the removed measure was the map measure, the first remaining
                                // associated measure takes its place, or null when none remain.
                                this.MainVM.MisuraMap = this.MisureAssociate.FirstOrDefault();
                            }

                            this.MainVM.CurrentProject.Status = ModifyStatus.Modified;
                            this.MainVM.UndoCommands.Push(new UndoCommand(new RelayCommand(this.ComandiViste.RemoveMisuraToVistaUndo), (true, this.MainVM.VistaAttiva.Id, misura.Id)));
                        }

                        if (this.MainVM.Plot is not null)
                        {
                            c = this.MainVM.Plot.ShowHideMisura(misura, visualizza);
                        }

                        if (this.MainVM.IsTableView)
                        {
                            // A table view is reset by passing null.
                            this.MainVM.PlotTable.SetTable(null);
                        }

                        this.MainVM.TabCursori.ShowHideParameter(misura, visualizza);

                        // Detail entries re-evaluate IsEnabled, since it can depend on which
                        // measures are now shown.
                        this.ChangeDettaglioEnable();
                    }
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            BaseLogged.log.Debug("End");
            return c;
        }

        /// <summary>
        /// Returns true for anything that is not this view model, null included. For this view
        /// model, it returns true only when the selection is a source or a source view.
        /// </summary>
        internal static bool HasSorgenteSelected(object obj)
        {
            bool ret = true;
            var owner = obj as TabProjectRisultatiVM;
            if (owner != null)
            {
                ret = owner.RisultatiSelected is NsSorgente || owner.RisultatiSelected is NsSorgenteView;
            }
            return ret;
        }

        internal void RefreshSorgente(string sorgenteId, bool? associa = null)
        {
            // Fresh source views are built from the selected document only to look up the source
            // by id. With no selected document nothing happens.
            List<NsSorgenteView> sorgs = MainVM?.SelectedDocument?.Sorgenti.Select(s => new NsSorgenteView(s, MainVM)).ToList();
            if (sorgs != null)
            {
                var sv = sorgs.FirstOrDefault(sv => sv.Id == sorgenteId);
                if (sv != null)
                {
                    this.RefreshSorgente(sv.Internal, associa);
                }
            }
        }

        /// <summary>
        /// Searches the cached source lists of all views. The first view whose list holds the id
        /// gets its entry updated, then the search stops.
        /// </summary>
        internal void RefreshSorgente(NsSorgente newSorgente, bool? associa = null)
        {
            foreach (var s in _sorgentiDisponibili)
            {
                var sord = s.Value.FirstOrDefault(sv => sv.Id == newSorgente.Id);
                if (sord != null)
                {
                    if (associa != null)
                    {
                        // When given, the association flag is written onto the incoming source
                        // before SetIdentical copies it onto the cached view.
                        newSorgente.InVista = (bool)associa;
                    }

                    sord.SetIdentical(newSorgente);
                    this.RefreshViste();
                    break;
                }
            }

            
        }

        /// <summary>
        /// Adds analysis views for every document of the project. Each view is stamped with the
        /// selected document's id at call time.
        /// </summary>
        internal void InitStatistiche(NsProject currentProject)
        {
            if (currentProject != null)
            {
                if (currentProject.NsDocs?.Count > 0)
                {
                    foreach (var d in currentProject.NsDocs)
                    {
                        this.AddAnalisi(d.Analisi);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the active tab is a statistic plot. The plot series and the matching
        /// cursor parameter are toggled together, the latter through the translated parameter name.
        /// </summary>
        internal void ShowHideStatistica(string id, bool show)
        {
            if (this.MainVM?.TagTabAttiva is ScottPlotStatistic s)
            {
                s.ShowHide(id, show);

                var paramName = GetStatisticParameterName(s.Statistiche[id].Name);
                this.MainVM.TabCursori.ShowHideStatistic(paramName, show);
            }
        }

        /// <summary>
        /// Replaces enum names with localized abbreviations. For example,
        /// "ProbabilityDensityFunction LAeq" becomes the DistProbNameSigla string followed by "
        /// LAeq".
        /// </summary>
        public static string GetStatisticParameterName(string statisticName)
        {
            var dp = StatisticType.ProbabilityDensityFunction.ToString();
            var distProb = Utility.LoadString("DistProbNameSigla");
            var pc = StatisticType.CumulativeProbability.ToString();
            var probCum = Utility.LoadString("ProbCumNameSigla");
            return statisticName.Replace(dp, distProb).Replace(pc, probCum);
        }

        /// <summary>
        /// Accepts two tag shapes: a statistic plot, which fills both statistics and cursors, or a
        /// 2-tuple of results with a cursor list or null, which fills only statistics.
        /// </summary>
        internal void ViewTabStatistiche(object tag)
        {
            if (tag != null)
            {
                if (tag is ScottPlotStatistic plottagStat && plottagStat is not null && MainVM is not null && plottagStat.CursorAnalisi != null)
                {
                    this.StatisticheVisualizzate = new ObservableCollection<NsStatisticaView>(plottagStat.Statistiche.Values.Select(asr => new NsStatisticaView(asr, this)));
                    this.MainVM.TabCursori.Cursori = new ObservableCollection<NsCursor>(plottagStat.CursorAnalisi.Cursors.Select(c => new NsCursor(c, MainVM, false)));
                }
            }


            if (tag != null)
            {
                // The second branch accepts a null cursor list, so tuples built without cursors
                // are shown too.
                if ((tag is ITuple tpl && tpl.Length == 2 && tpl[0] is List<AnalisiStatisticaResult> analisi && tpl[1] is List<CursorStatistic> cs) || 
                    (tag is ITuple tpl1 && tpl1.Length == 2 && tpl1[0] is List<AnalisiStatisticaResult> analisi1 && tpl1[1] is null))
                {
                    (List<AnalisiStatisticaResult> analisi, List<CursorStatistic> cursoriStatistica) tpli = ((List<AnalisiStatisticaResult> analisi, List<CursorStatistic> cursoriStatistica))tag;
                    // A spectrum is expanded from its first result into several statistic rows.
                    // Other types map one result to one row.
                    if (tpli.analisi?.FirstOrDefault()?.Type == StatisticType.Spectrum)
                    {
                        this.StatisticheVisualizzate = new ObservableCollection<NsStatisticaView>(NsStatisticaView.FromSpectralAnalisi(tpli.analisi.FirstOrDefault(), this));
                    }
                    else
                    {
                        this.StatisticheVisualizzate = new ObservableCollection<NsStatisticaView>(tpli.analisi.Select(asr => new NsStatisticaView(asr, this)));
                    }
                }
            }

            this.MainVM?.ComandiGrafici.OnPropertyChanged("DistribuzioneDettaglioVisibility");
        }

        /// <summary>
        /// Removes the project's views from a copied list, so the collection is not changed while
        /// it is being enumerated.
        /// </summary>
        internal void RemoveProject(NsProject viewProject)
        {
            foreach (var v in ProjectViste.Where(v => v.Project.Id == viewProject.Id).ToList())
            {
                ProjectViste.Remove(v);
            }

            // The measure, source and analysis lists belong only to the current project, so they
            // are cleared only when that project is the one removed.
            if (viewProject.Id == this.MainVM?.CurrentProject?.Id)
            {
                MisureAssociabili.Clear();
                OnPropertyChanged("MisureAssociabili");
                CollectionViewSource.GetDefaultView(MisureAssociabili).Refresh();

                SorgentiDisponibili.Clear();
                OnPropertyChanged("SorgentiDisponibili");
                CollectionViewSource.GetDefaultView(SorgentiDisponibili).Refresh();

                AnalisiStatistiche.Clear();
                CollectionViewSource.GetDefaultView(AnalisiStatistiche).Refresh();
            }

            // The selection is always cleared, even for a project that was not current.
            if (this.MainVM != null)
            {
                this.MainVM.SelectedItem = null;
                this.MainVM.MisuraSelected = null;
            }
        }

        /// <summary>
        /// Rebuilds the source list for the active view. Without an active view or project the list
        /// stays empty. InVista and the colour come from the view and from each source.
        /// </summary>
        public void SetSorgentiDisponibili()
        {
            BaseLogged.log.Debug("Begin");
            _disponibili = new List<NsSorgenteView>();

            NsVista v = this.MainVM?.VistaAttiva;
            if (v != null)
            {
                if (this.MainVM?.CurrentProject != null)
                {   _disponibili = this.MainVM.CurrentProject.Sorgenti?.Select(s => new NsSorgenteView(s, this.MainVM) { InVista = v.SorgentiAssociate.Contains(s.Id), Color = s.Color })?.ToList() ?? new List<NsSorgenteView>() ;


                    // When the rebuilt list matches the cached one, the cached instance is reused,
                    // so references the UI holds stay valid. Otherwise the cache is replaced.
                    if (_sorgentiDisponibili.ContainsKey(v.VistaId))
                    {
                        if (!_sorgentiDisponibili[v.VistaId].SequenceEqual(_disponibili))
                        {
                            _sorgentiDisponibili[v.VistaId] = _disponibili;
                        }
                        else
                        {
                            _disponibili = _sorgentiDisponibili[v.VistaId];
                        }
                    }

                    if (!_sorgentiDisponibili.ContainsKey(v.VistaId))
                    {
                        _sorgentiDisponibili.Add(v.VistaId, _disponibili);
                    }

                    // The impulse source is appended as an extra checked entry coloured from the
                    // document's impulse settings. It goes into the same list object that was
                    // stored in the cache.
                    var imp = this.MainVM.SelectedDocument?.SorgenteImpulsi;
                    if(imp != default(NsSorgente))
                    {
                        var sImp = new NsSorgenteView(imp, this.MainVM) { IsImpulse = true, IsChecked = true };
                        if(this.MainVM.SelectedDocument?.SorgenteImpulsi != null)
                        {
                            sImp.Color = Color.FromArgb(this.MainVM.SelectedDocument.Impulsi.Color);
                            _disponibili.Add(sImp);
                        }
                        
                    }

                    // The spectral histogram, when present, rebuilds its own source list after
                    // this one.
                    if(this.MainVM.Plot?.SpectralHistogramVM is not null)
                    {
                        this.MainVM.Plot.SpectralHistogramVM.SetSorgentiDisponibili();
                    }
                }
            }
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Appends a non-selectable title row for the document, then its named measures whose item
        /// type has any of the listed flags, sorted by name.
        /// </summary>
        public void GetMisureBase(List<NsMisuraView> ret, NsDocument doc)
        {
            ret.Add(new NsMisuraView(doc.Id, doc.Name) { IsSelezionabile = false, IsTitolo = true });

            ret.AddRange(doc.Misure.Where(m => !string.IsNullOrEmpty(m.Name)).Where(m => (m.ItemType & TreeViewItemType.Misura) > 0 || (m.ItemType & TreeViewItemType.MisuraDerivata) > 0 || (m.ItemType & TreeViewItemType.Meter) > 0 || (m.ItemType & TreeViewItemType.RunningLeq) > 0 || (m.ItemType & TreeViewItemType.RunningLeqStored) > 0).Select(m => (new NsMisuraView(m, this, false))).OrderBy(m => m.Name));
            ret = ret.DistinctBy(m => m.Id).ToList();
        }

        /// <summary>
        /// Reading MisureAssociabili here can trigger its lazy rebuild. Only detail entries are
        /// notified.
        /// </summary>
        public void ChangeDettaglioEnable()
        {
            if (MisureAssociabili?.Count > 0 )
            {
                foreach (var ma in MisureAssociabili) 
                { 
                    if (ma.HasDettaglioMisure)
                    {
                        foreach(var d in ma.DettaglioMisure)
                            {
                                d.OnPropertyChanged("IsEnabled");
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Flattens one level: top-level entries followed by the detail entries of each parent that
        /// has them.
        /// </summary>
        public List<NsMisuraView> GetAllMisureAssociabili()
        {
            var ret = this.GetMisureAssociabili();
            var allLit = ret.ToList();
            foreach (var t in ret)
            {
                if (t.HasDettaglioMisure)
                {
                    allLit.AddRange(t.DettaglioMisure);
                }
            }

            return allLit;
        }

        /// <summary>
        /// Every other available source leaves edit mode; the source's own flag is not touched. The
        /// plot is always told, even when s is null.
        /// </summary>
        internal void SorgentiEdit(Sorgente s)
        {
            if (s != null)
            {
                foreach (var sd in this.SorgentiDisponibili)
                {
                    if (sd.Id != s.Id)
                    {
                        sd.InEdit = false;
                    }
                }
            }

            this.MainVM?.Plot?.ScottPlott?.SorgenteEdit(s);
        }

        /// <summary>
        /// Acts only when a current project exists, and first switches to the view's project.
        /// </summary>
        private void RisultatiSelectedVista(NsVista value)
        {
            if (value != null)
            {
                if (this.MainVM?.CurrentProject != null)
                {
                    this.MainVM.CurrentProject = value.Project;

                    if (SorgentiDisponibili != null)
                    {
                        OnPropertyChanged("SorgentiDisponibili");
                        CollectionViewSource.GetDefaultView(SorgentiDisponibili).Refresh();
                    }

                    if (StatisticheVisualizzate != null)
                    {
                        OnPropertyChanged("StatisticheVisualizzate");
                        CollectionViewSource.GetDefaultView(StatisticheVisualizzate).Refresh();
                    }

                    if (value != null)
                    {
                        var tab = this.MainVM.TabViste2.FirstOrDefault(v => v.Id == value.Id);

                        if (tab?.PaneId != null)
                        {
                            // The tab is activated only if the view is open with a pane and that
                            // pane is not already active, which avoids re-activating the current
                            // tab.
                            if (this.MainVM.VistaAttiva2?.PaneId != tab?.PaneId)
                            {
                                this.MainVM.AttivaTab(value);
                            }
                        }
                    }
                }
            }
        }

        private void AddAnalisi(List<AnalisiStatistica> analisi)
        {
            foreach (var a in analisi)
            {
                this.AnalisiStatistiche.Add(new NsAnalisiStatisticaView(a, a.Distribuzioni, a.ProbabilitàCumulative, a.CalcoloPercentilii, a.DistribuzioniTemporali, a.SpectralStatistics, this.MainVM?.SelectedDocument?.Id ?? string.Empty, this));
            }
        }

        private void RisultatiSelectedSorgente(NsSorgente nsSorgente)
        {
            if (this.MainVM != null)
            {
                this.MainVM.Sorgente = nsSorgente;
            }
        }

        /// <summary>
        /// ret accumulates across documents. For each document, the base rows are appended and
        /// misureAssociabili is taken as a copy of them. Running Leq and frequency-profile details
        /// go into that copy, while spectral title rows go into ret.
        /// </summary>
        private List<NsMisuraView> GetMisureAssociabili()
        {
            BaseLogged.log.Debug("Begin");
            var ret = new List<NsMisuraView>();
            var vista = this.MainVM?.VistaAttiva;

            if (this.MainVM?.CurrentProject?.NsDocs?.Count > 0)
            {
                foreach (var d in this.MainVM.CurrentProject.NsDocs)
                {
                    this.GetMisureBase(ret, d);

                    var misureAssociabili = ret.ToList();
                    AggiungiRunningLeq(ret, misureAssociabili);
                    AggiungiComponentiSpettrali(ret, d, misureAssociabili);

                    if (vista != null)
                    {
                        var misureAssociate = this.MainVM.CurrentProject?.MisureAssociateAVista(vista.VistaId).Where(m => m != null).Select(m => (new NsMisuraView(m, this, true))).ToList();
                        if (misureAssociabili != null && misureAssociate != null)
                        {
                            // The gate is closed while IsChecked is set, so any VisualizzaMisura
                            // call during the marking does nothing.
                            this._visualizzaMisura = false;

                            foreach (var ma in misureAssociate)
                            {
                                if (ma.Misura != null)
                                {
                                    // Matching is by id in the copy, so detail entries such as
                                    // band profiles can be checked too.
                                    var mAssoc = misureAssociabili.FirstOrDefault(m => m.Id == ma.Id);
                                    if (mAssoc != null)
                                    {
                                        mAssoc.IsChecked = true;
                                    }
                                }
                            }

                            this._visualizzaMisura = true;

                            // Same caching rule as SetSorgentiDisponibili: an equal list is
                            // swapped for the cached instance, otherwise the cache is replaced or
                            // added.
                            if (_misureAssociate.ContainsKey(vista.VistaId))
                            {
                                if(!_misureAssociate[vista.VistaId].SequenceEqual(ret))
                                {
                                    _misureAssociate[vista.VistaId] = ret;
                                }
                                else
                                {
                                    ret = _misureAssociate[vista.VistaId];
                                }
                            }

                            if(!_misureAssociate.ContainsKey(vista.VistaId))
                            {
                                _misureAssociate.Add(vista.VistaId, ret);
                            }
                        }
                    }
                }
            }

            BaseLogged.log.Debug("End");
            return ret;
        }

        #region Running Leq

        /// <summary>
        /// For each Leq measure, ensures two detail entries, the running Leq and its stored form.
        /// Both names come from the measure's ponderation.
        /// </summary>
        private void AggiungiRunningLeq(List<NsMisuraView> ret, List<NsMisuraView> associabiliDettaglio)
        {
            var misureLeq = ret.Where(mv => mv?.Misura != null && mv.Misura.IsLeq()).ToList();

            foreach (var mLeq in misureLeq)
            {
                var name = Misura.GetRunningLeqName(mLeq.Misura?.Metadata.ponderation, false);
                this.AddMisuraDettaglio(associabiliDettaglio, mLeq, name, TreeViewItemType.RunningLeq);

                name = Misura.GetRunningLeqName(mLeq.Misura?.Metadata.ponderation, true);
                this.AddMisuraDettaglio(associabiliDettaglio, mLeq, name, TreeViewItemType.RunningLeqStored);
            }
        }

        /// <summary>
        /// An existing detail with that name is reused and linked back to its parent if it has no
        /// original. A new detail is attached to the parent by CreaDettaglioMisura but is not added
        /// to associabiliDettaglio in this call.
        /// </summary>
        private void AddMisuraDettaglio(List<NsMisuraView> associabiliDettaglio, NsMisuraView mv, string name, TreeViewItemType itemType)
        {
            var mLeqPot = mv.DettaglioMisure.FirstOrDefault(d => d.Misura?.Name == name);
            if (mLeqPot == null)
            {
                mLeqPot = this.CreaDettaglioMisura(mv, name, itemType);
            }
            else
            {
                associabiliDettaglio.Add(mLeqPot);
                if(mLeqPot.Misura != null && mLeqPot.Misura.MisuraOriginal == null)
                {
                    mLeqPot.Misura.MisuraOriginal = mv.Misura;
                }
            }
        }

        private NsMisuraView CreaDettaglioMisura(NsMisuraView mv, string name, TreeViewItemType itemType)
        {
            NsMisuraView mDettaglioView;
            // The id joins the parent view name, the detail name and a new GUID, so every call
            // yields a distinct id even for equal names.
            var id = $"{mv.Name}/{name}/{Guid.NewGuid()}";
            Misura mDettaglio = new Misura(name, mv.Misura)
            {
                Id = id,
                ItemType = itemType,
                Color = Color.FromArgb(0, Color.White)
            };

            mDettaglioView = new NsMisuraView(mDettaglio, this, false);
            // The detail is registered in both the parent view and the parent measure, keeping the
            // two lists in step.
            mv.DettaglioMisure.Add(mDettaglioView);
            mv.Misura?.DettaglioMisure.Add(mDettaglio);
            return mDettaglioView;
        }

        #endregion

        /// <summary>
        /// Builds a non-selectable title row per octave-type spectral measure, with one
        /// frequency-profile measure per band as its details.
        /// </summary>
        private void AggiungiComponentiSpettrali(List<NsMisuraView> misureAssociabili, NsDocument doc, List<NsMisuraView> associabiliDettaglio)
        {
            BaseLogged.log.Debug("Begin");
            var spectralMeasures = doc.Misure.Where(m => !string.IsNullOrEmpty(m.Name) &&
                                                        ((m.ItemType & TreeViewItemType.Octave) != 0 ||
                                                        (m.ItemType & TreeViewItemType.ThirdOctave) != 0 ||
                                                        (m.ItemType & TreeViewItemType.Analysis) != 0
                                                        ));

            // The query is deferred, so Count() and the loop each enumerate the document's
            // measures.
            if (spectralMeasures != null && spectralMeasures.Count() > 0)
            {
                foreach (var sm in spectralMeasures)
                {
                    if (sm.Metadata is OctaveMeasureDoc md)
                    {
                        // The model's detail list is cleared first, so repeated builds do not
                        // accumulate band profiles.
                        sm.DettaglioMisure.Clear();
                        var mvTitolo = new NsMisuraView(sm, this, false) { IsSelezionabile = false };

                        BaseLogged.log.Debug("FrequencyProfile start");
                        foreach (var band in md.bands)
                        {
                            var singleFrequency = sm.GetFrequencyProfile(band, mvTitolo.Misura);

                            var mv = new NsMisuraView(singleFrequency, this, false);
                            mvTitolo.DettaglioMisure.Add(mv);
                            mvTitolo.Misura?.DettaglioMisure.Add(singleFrequency);
                            associabiliDettaglio.Add(mv);
                        }

                        BaseLogged.log.Debug("FrequencyProfile end");
                        misureAssociabili.Add(mvTitolo);
                    }
                }
            }

            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Rebuilds the associated list from the project for the given view, or the active one.
        /// Duplicates are removed with Distinct on the views.
        /// </summary>
        private void SetMisureAssociate(NsVista vistaAttivata = null)
        {
            BaseLogged.log.Debug("Begin");
            this._settingMisureAssociate = true;

            var lista = new List<NsMisuraView>();
            var vista = vistaAttivata ?? this.MainVM?.VistaAttiva;
            if (vista != null)
            {
                if (this.MainVM?.CurrentProject != null)
                {
                    lista.AddRange(this.MainVM.CurrentProject.MisureAssociateAVista(vista.VistaId).Where(m => m != null).Select(m => (new NsMisuraView(m, this, true))).Distinct().ToList());
                }
            }

            this.MisureAssociate = new RadObservableCollection<NsMisuraView>(lista);
            // The associable list is emptied only for the active view, which forces its lazy
            // rebuild against that view; an inactive view leaves it untouched.
            if (vistaAttivata == null || vistaAttivata.Id == this.MainVM?.VistaAttiva?.Id)
            {
                this.MisureAssociabili = new RadObservableCollection<NsMisuraView>();
            }

            this._settingMisureAssociate = false;
            BaseLogged.log.Debug("End");
        }

        private NsDocument _documentoSelected;

        RadObservableCollection<NsMisuraView> _associate = new RadObservableCollection<NsMisuraView>();

        RadObservableCollection<NsMisuraView> _misureAssociabili = new RadObservableCollection<NsMisuraView>();

        RadObservableCollection<NsVista> _projectViste = new RadObservableCollection<NsVista>();

        ObservableCollection<NsAnalisiStatisticaView> _analisiStatistiche = new ObservableCollection<NsAnalisiStatisticaView>();

        private ObservableCollection<NsStatisticaView> _statisticheVisualizzate = new ObservableCollection<NsStatisticaView>();

        ObservableCollection<NsDocument> _documentiDisponibili = new ObservableCollection<NsDocument>();

        object _risultatiSelected;

        /// <summary>
        /// Does nothing when no action has been assigned.
        /// </summary>
        private void ClearHilightCursors()
        {
            this.ClearHilightCursorsAction?.Invoke();
        }

        public System.Action ClearHilightCursorsAction { get; set; }
    }
}
