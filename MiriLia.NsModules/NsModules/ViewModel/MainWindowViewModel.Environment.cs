using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The members of the main view model that the environment screens use.
    /// </summary>
    public partial class MainWindowViewModel
    {
        private DispatcherTimer _licenseTimer;
        private ProjectsVM _projectVM;
        private bool _isLicensed;

        /// <summary>True while the licence grants the program's module (building insulation for NsIsolation, else environment); the commands that follow it are asked again.</summary>
        public bool IsLicensed { get => _isLicensed; private set { _isLicensed = value; OnPropertyChanged("IsLicensed"); RelayCommand.InvalidateRequerySuggested(); } }

        /// <summary>Checks the licence now and then every minute until StopLicenseTick.</summary>
        public void StartLicenseTick()
        {
            if (_licenseTimer == null)
            {
                _licenseTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
                _licenseTimer.Tick += (s, e) => CheckLicense();
            }
            CheckLicense();
            _licenseTimer.Start();
        }

        public void StopLicenseTick()
        {
            _licenseTimer?.Stop();
        }

        /// <summary>The projects open (written by env past 13:00, since ui had not written it).</summary>
        public ProjectsVM ProjectVM => _projectVM ??= new ProjectsVM(this);

        /// <summary>Opens project in the program: it becomes the current project.</summary>
        public void ApriProgetto(NsProject project)
        {
            Projects.Add(project.Id);
            if (!ProjectVM.Projects.Contains(project))
                ProjectVM.Projects.Add(project);
            CurrentProject = project;
            TabRisultati.InitStatistiche(project);
        }

        /// <summary>Stores the current project as it is now.</summary>
        public void SalvaProgetto()
        {
            using var session = TimeSerie.OpenSession();
            TimeSerie.SaveProject(CurrentProject.GetDbProject(), true, session);
        }

        /// <summary>The steps that can be undone, last one on top (shows and hides of measurements in the results panel).</summary>
        public Stack<UndoCommand> UndoCommands { get; } = new Stack<UndoCommand>();

        /// <summary>Makes vista the active tab, opening it in a new tab first when it is not open.</summary>
        public void AttivaTab(NsVista vista)
        {
            var tab = TabViste2.FirstOrDefault(v => v.Id == vista.Id);
            if (tab == null)
            {
                TabViste2.Add(vista);
                tab = vista;
            }
            VistaAttiva2 = tab;
        }

        /// <summary>
        /// Selects the document documentId of the open projects and, among its measurements, misuraId
        /// (the one selected stays when the document has no such measurement).
        /// </summary>
        public void SetSelecteDocument(string documentId, string misuraId)
        {
            var documento = ProjectVM.Projects.SelectMany(p => p.NsDocs).FirstOrDefault(d => d.Id == documentId);
            if (documento == null)
                return;
            SelectedDocument = documento;
            MisuraSelected = documento.Misure.FirstOrDefault(m => m.Id == misuraId) ?? MisuraSelected;
        }

        private NsMisuraView _misuraMap;

        /// <summary>The measurement drawn on the map plot of the active view.</summary>
        public NsMisuraView MisuraMap { get => _misuraMap; set { _misuraMap = value; OnPropertyChanged(nameof(MisuraMap)); } }

        /// <summary>The series waiting to be drawn in the view being opened.</summary>
        public List<TimeHistory> SerieDaCaricare { get; } = new List<TimeHistory>();

        /// <summary>True when vista is not open in a tab yet.</summary>
        protected bool ShouldOpenNewVista(NsVista vista)
        {
            return vista != null && TabViste2.All(v => v.Id != vista.Id);
        }

        /// <summary>
        /// Opens vista in a new tab with serie to draw in it, as the current view of the project unless
        /// ignoraRisultati; false when vista is open already.
        /// </summary>
        protected bool CreateAndAddNewVista(NsVista vista, TimeHistory serie, bool ignoraRisultati)
        {
            if (!ShouldOpenNewVista(vista))
                return false;
            SerieDaCaricare.Add(serie);
            TabViste2.Add(vista);
            VistaAttiva2 = vista;
            if (!ignoraRisultati && CurrentProject != null)
                CurrentProject.CurrentVista = vista;
            return true;
        }

        private RelayCommand _loadMisuraCommand;

        /// <summary>
        /// Loads the measurement given (a Misura, or each one of a NamedSection) into the active view, in place
        /// of the one with its id there, makes it the selected one and draws its main series (read first when it has
        /// no samples) on the view's plot.
        /// </summary>
        public RelayCommand LoadMisuraCommand => _loadMisuraCommand ??= new RelayCommand(p =>
        {
            // The tree runs it on a double-clicked section without asking CanExecute.
            if (VistaAttiva == null)
                return;
            var misure = p is NamedSection sezione ? sezione.Misure : p is Misura m ? new List<Misura> { m } : new List<Misura>();
            foreach (var misura in misure)
            {
                // The tonal search's minimum-spectrum series (SpectralColorMapVM.ShowSonogrammaDeiMinimi) opens in a window of its
                // own: its colour map, loaded on it (IsMinimalSpectre), carries the search on (SonogrammaDeiMinimiShown).
                if (misura.Metadata?.measureId == TimeSerie.NAME_SERIE_MINIMALSPECTRE)
                {
                    ApriVista(misura);
                    continue;
                }
                // A section's measurements from the tree have no samples read yet.
                misura.LoadTimeHistory();
                var indice = VistaAttiva.MisureAssociate.FindIndex(a => a.Id == misura.Id);
                if (indice >= 0)
                    VistaAttiva.MisureAssociate[indice] = misura;
                else
                    VistaAttiva.MisureAssociate.Add(misura);
                MisuraSelected = misura;
                if (misura.MainTimeHistory != null)
                    Plot?.ScottPlott?.TimeHistory(misura.MainTimeHistory, misura.Id, misura.Name, new List<Cursor>(), misura.MainTimeHistory.Period, VistaAttiva.UnitàDiMisura);
            }
        }, p => VistaAttiva != null);

        private void CheckLicense()
        {
            IsLicensed = Module == ModulesEnum.NS_ISOLATION ? License.SisAttivo(DateTime.Now) : License.EnsAttivo(DateTime.Now);
            if (!IsLicensed)
                ShowInfo(ResourceDictionaries.Utility.LoadString("LicenzaNonValida"));
        }
    }
}
