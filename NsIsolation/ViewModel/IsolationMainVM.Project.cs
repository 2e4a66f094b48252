using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MiriLia.NsModules.BaseStrutture;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    using Modules = MiriLia.NsModules.Db.Modules;
    /// <summary>
    /// The project of IsolationMainVM: what it creates for it (the project and its tree, the
    /// processing tab, the plots, the cursor tab) and the project commands of the main window.
    /// </summary>
    public partial class IsolationMainVM
    {
        private ProjectVM _projectVM;
        private BuildingTreeVM _buildingTree;
        private ProcessingTabVM _processingTab;
        private RelayCommand _newProjectCommand, _editBuildingCommand, _openProjectCommand, _saveProjectCommand, _closeProjectCommand;

        /// <summary>The open project, its building tree and its report tree.</summary>
        public new ProjectVM ProjectVM { get => _projectVM ??= new ProjectVM(this); set { _projectVM = value; OnPropertyChanged(nameof(ProjectVM)); } }

        /// <summary>The main tree: a session dropped on a position is read into the open project at once (the wizard's tree defers it).</summary>
        public BuildingTreeVM BuildingTree => _buildingTree ??= new BuildingTreeVM(this, null, true);

        public ProcessingTabVM ProcessingTab => _processingTab ??= new ProcessingTabVM(this);

        /// <summary>
        /// The plot commands of NsIsolation (cursors move in the analysis panes too) and the cursor
        /// tab of the analysis panes, in the base members every pane reaches.
        /// </summary>
        partial void Crea()
        {
            ComandiGrafici = new IsolationPlotCommands(this);
            TabCursori = new IsolationCursoriTabVM(this);
        }

        /// <summary>The plot of the measurement open in the processing pane.</summary>
        public IsolationPlotVM ActivePlot => Plot as IsolationPlotVM;

        /// <summary>The cursor tab of the analysis panes.</summary>
        public IsolationCursoriTabVM IsolationCursoriTab => TabCursori as IsolationCursoriTabVM;

        /// <summary>True when the equipment standard is the engineering one (ISO 16032), false for the survey one (ISO 10052).</summary>
        public bool UsingNormativaEquipmentEng => ProjectVM.CurrentProject?.Building?.NormativaEquipmentName?.Contains("16032") == true;

        /// <summary>Set by the main window: the building wizard, for a new building (null) or to edit one; null when cancelled.</summary>
        public Func<Building, Building> EditBuildingAction { get; set; }

        /// <summary>Set by the main window: the stored project the user chooses, null when cancelled.</summary>
        public Func<NsProject> OpenProjectAction { get; set; }

        /// <summary>Set by the main window: closes the panes of the document host.</summary>
        public Action CloseAllPanesAction { get; set; }

        public RelayCommand NewProjectCommand => _newProjectCommand ??= new RelayCommand(p => NuovoProgetto(), p => IsLicensed && EditBuildingAction != null);
        public RelayCommand EditBuildingCommand => _editBuildingCommand ??= new RelayCommand(p => ModificaEdificio(), p => IsLicensed && EditBuildingAction != null && ProjectVM.CurrentProject != null);
        public RelayCommand OpenProjectCommand => _openProjectCommand ??= new RelayCommand(p => ApriProgettoScelto(OpenProjectAction?.Invoke()), p => IsLicensed && OpenProjectAction != null);
        public RelayCommand SaveProjectCommand => _saveProjectCommand ??= new RelayCommand(p => SalvaProgetto(), p => IsLicensed && ProjectVM.CurrentProject != null);
        public RelayCommand CloseProjectCommand => _closeProjectCommand ??= new RelayCommand(p => ChiudiProgetto(), p => ProjectVM.CurrentProject != null);

        /// <summary>
        /// The wizard for building (null for a new one); its tree shows the building it edits in the
        /// projects of ProjectVM, which get back the open project afterwards.
        /// </summary>
        private Building ApriWizard(Building building)
        {
            var aperti = ProjectVM.Projects;
            var result = EditBuildingAction(building);
            ProjectVM.Projects = aperti;
            BuildingTree.OnPropertyChanged(nameof(BuildingTree.TreeProjects));
            return result;
        }

        private void NuovoProgetto()
        {
            var building = ApriWizard(null);
            if (building == null)
                return;
            ChiudiProgetto();
            var project = new NsProject
            {
                Id = Guid.NewGuid().ToString(),
                Name = building.Name,
                Descrizione = building.Description,
                DataCreazione = DateTime.Now,
                DataUltimaModifica = DateTime.Now,
                Module = Modules.NsBuilding,
                Building = building,
            };
            project.AddDocuments(Sessioni(building));
            building.CollegaMisure(project.NsDocs.Select(d => d.Internal));
            // The project's report, whose settings the report tree edits and the report header shows
            project.Reports.Add(new NsReport(new Db.Report { CreationTime = DateTime.Now }, project, License.License));
            ApriProgetto(project);
            SalvaProgetto();
        }

        /// <summary>The sessions the wizard downloaded, once each (sessions of the same name are distinct), but those already documents of project.</summary>
        private static ConcurrentDictionary<string, Dl5> Sessioni(Building building, NsProject project = null) =>
            new ConcurrentDictionary<string, Dl5>(building.Misurazioni.Where(d => d?.name != null && project?.NsDocs.Any(doc => doc.Internal.Misure.Any(m => m.CloudSessionId == d.id)) != true)
                .GroupBy(d => d.id).Select(g => new KeyValuePair<string, Dl5>(g.Key, g.First())));

        private void ModificaEdificio()
        {
            var project = ProjectVM.CurrentProject;
            var building = ApriWizard(project.Building);
            if (building == null)
                return;
            project.Building = building;
            project.AddDocuments(Sessioni(building, project));
            building.CollegaMisure(project.NsDocs.Select(d => d.Internal));
            // The tree was built from the old building.
            project.BuildingTree = new BuildingTree(building);
            CloseAllPanesAction?.Invoke();
            ApriProgetto(project);
        }

        /// <summary>The project chosen replaces the open one, which is closed first (saved if the user wants, its panes closed).</summary>
        private void ApriProgettoScelto(NsProject project)
        {
            if (project == null)
                return;
            ChiudiProgetto();
            ApriProgetto(project);
        }

        /// <summary>Makes project the open one: its tree, its measurements, its reports.</summary>
        public void ApriProgetto(NsProject project)
        {
            if (project == null)
                return;
            var isolationProject = project as IsolationProject ?? new IsolationProject(project);
            // The documents report their changes to the project that is open.
            foreach (var document in isolationProject.NsDocs)
                document.Parent = isolationProject;
            Partitions.Clear();
            Equipments.Clear();
            UnitReviews.Clear();
            Reports.Clear();
            CachedReverberationValues.Clear();
            CachedMeasures.Clear();
            CachedDecayType.Clear();
            ProjectVM.Projects = new ObservableCollection<NsProject> { isolationProject };
            CurrentProject = isolationProject;
            Projects.Clear();
            Projects.Add(isolationProject.Id);
            ProcessingTab.SetMeasurements(isolationProject.NsDocs);
            if (isolationProject.Building != null)
                ProjectVM.Report.InitReports(isolationProject.Building);
            BuildingTree.OnPropertyChanged(nameof(BuildingTree.TreeProjects));
        }

        private void SalvaProgetto()
        {
            var project = ProjectVM.CurrentProject;
            var stored = project.GetDbProject();
            // NsIsolation's projects are building projects, whatever project they were opened from.
            stored.Module = Modules.NsBuilding;
            ProjectManager.SaveProject(stored);
            project.SetUnmodified();
        }

        private void ChiudiProgetto()
        {
            var project = ProjectVM.CurrentProject;
            if (project == null)
                return;
            if (project.Status != ModifyStatus.None && ShowConfirm(ResourceDictionaries.Utility.LoadString("ConfirmSaveProject")))
                SalvaProgetto();
            CloseAllPanesAction?.Invoke();
            Partitions.Clear();
            Equipments.Clear();
            UnitReviews.Clear();
            Reports.Clear();
            ProjectVM.Report.CloseReport();
            ProjectVM.Projects = new ObservableCollection<NsProject>();
            CurrentProject = null;
            Projects.Clear();
            ProcessingTab.SetMeasurements(null);
            BuildingTree.OnPropertyChanged(nameof(BuildingTree.TreeProjects));
        }
    }
}
