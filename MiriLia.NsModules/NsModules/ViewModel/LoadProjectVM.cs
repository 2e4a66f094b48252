/*
 * Backs the project-selection dialog. It loads the projects for a module, hides those already open
 * in the main view model, and exposes the top-level ones as a two-level tree for binding.
 * Selecting a project enables acceptance. Closing with a true argument records the selection in
 * the saved recent-projects list. Turning IsBusy off reloads the list from scratch.
 */
using MiriLia.NsModules.Configurazione;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ResourceDictionaries.ViewModel;
using MiriLia.NsUtility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.ViewModel
{
    using Modules = MiriLia.NsModules.Db.Modules;

    public class LoadProjectVM : ViewModelBase, ResourceDictionaries.ViewModel.IBusyWindow
    {
        private MainVMBase _mainVM;
        private NsProjectHierarchy _selectedProject;
        private List<NsProject> _projects = new List<NsProject>();
        private RadObservableCollection<NsProjectHierarchy> __projects = new RadObservableCollection<NsProjectHierarchy>();

        /// <summary>
        /// The main view model must be assigned before Init, because InitProjects reads its open
        /// projects to filter the list.
        /// </summary>
        public LoadProjectVM(bool isEnabled, MainVMBase mainVM, Modules modules = Modules.NS3)
        {
            _mainVM = mainVM;
            Init(isEnabled, modules);
        }
        public RadObservableCollection<NsProjectHierarchy> Projects { get => __projects; set { __projects = value; OnPropertyChanged("Projects"); } }
        /// <summary>
        /// CanAccept is derived from the selection, so its change notification is raised here too.
        /// </summary>
        public NsProjectHierarchy SelectedProject { get => _selectedProject; set { _selectedProject = value; OnPropertyChanged("SelectedProject"); OnPropertyChanged("CanAccept"); } }

        public NsProject ProjectAccepted => SelectedProject?.Internal;
        public bool CanAccept => SelectedProject != null;

        private bool _isBusy = false;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
                // Ending a busy period reloads the list. Clear comes first so the reload does not
                // append duplicates. The module is NS3 when the main module is NS3 and SIS
                // otherwise, and loading is always enabled.
                if (!_isBusy)
                {
                    BusyMessage = Utility.LoadString("BusyMessageDef");
                    Projects.Clear();
                    Init(true, _mainVM?.Module == ModulesEnum.NS3 ? Modules.NS3 : Modules.SIS);
                }
            }
        }

        private string _busyMessage = string.Empty;
        public string BusyMessage { get => _busyMessage; set { _busyMessage = value; OnPropertyChanged("BusyMessage"); } }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when the NS3 module lacks the Ens flag
        /// or the ANALISI module lacks the Sis flag. With no main view model both sides are false.
        /// </summary>
        public bool IsDemoLicense => _mainVM?.Module == ModulesEnum.NS3 && !_mainVM.License.License.EnabledModules.Ens || _mainVM?.Module == ModulesEnum.ANALISI && !_mainVM.License.License.EnabledModules.Sis;
        private RelayCommand _ImportDemoProjectCommand;
        public RelayCommand ImportDemoProjectCommand
        {
            get
            {
                if (_ImportDemoProjectCommand == null)
                    _ImportDemoProjectCommand = new RelayCommand(ImportDemoProjectCommand_Execute, ImportDemoProjectCommand_CanExecute);
                return _ImportDemoProjectCommand;
            }
        }
        private void ImportDemoProjectCommand_Execute(object obj)
        {
            // Only a MainWindowViewModel owns the project commands; for any other main view model
            // the command does nothing.
            if ((_mainVM as MainWindowViewModel) is MainWindowViewModel vm)
                vm.ProjectVM.ImportDemoProjectsCommand.Execute(this);
        }

        private bool ImportDemoProjectCommand_CanExecute(object obj) => true;


        private void Init(bool isEnabled, Modules modules)
        {
            _projects = MiriLia.NsModules.Model.Analisi.LoadProjects(isEnabled, modules);
            // Top-level projects are those with no parent, or a parent whose Id is null or empty.
            var firstLevel = _projects.Where(p => string.IsNullOrEmpty(p.ParentProject?.Id));
            InitProjects(firstLevel);
        }

        private void InitProjects(IEnumerable<NsProject> firstLevel)
        {
            var projectsOpen = _mainVM?.Projects ?? new List<string>();

            foreach (var flp in firstLevel)
            {
                // A project already open in the main window is left out together with its whole
                // entry, and an open subproject is also filtered from its parent's children.
                if (projectsOpen.Any(p => p == flp.Id)) continue;
                var subProjects = _projects.Where(p => p.ParentProject?.Id == flp.Id).Where(p2 => !projectsOpen.Any(p3 => p3 == p2.Id));

                NsProjectHierarchy projectH = new NsProjectHierarchy(flp, subProjects.ToList());
                // For the recursive call on subprojects this check is false, so only first-level
                // items reach Projects and the bound tree has just two levels.
                if (string.IsNullOrEmpty(flp.ParentProject?.Id))
                {
                    Projects.Add(projectH);
                }
                InitProjects(subProjects);
            }
        }


        private RelayCommand _closeCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand(CloseCommand_Execute, (obj) => true);
                return _closeCommand;
            }
        }
        public void CloseCommand_Execute(object obj)
        {
            // Only an accept (argument true) with a selection updates the history; any other
            // argument leaves the settings untouched.
            if (SelectedProject != null && obj is bool b && b)
            {
                if ((Configurator.Instance.MainSettings2.RecentProjects == null)) Configurator.Instance.MainSettings2.RecentProjects = new List<RecentProject>();
                RecentProject recentProject = new RecentProject() { Id = SelectedProject.Internal.Id, Name = SelectedProject.Internal.Name, Module = SelectedProject.Internal.Module };
                // Whether an existing entry is found depends on RecentProject's equality. A match
                // is removed so the project moves to the front instead of appearing twice.
                if (Configurator.Instance.MainSettings2.RecentProjects.Contains(recentProject)) Configurator.Instance.MainSettings2.RecentProjects.Remove(recentProject);
                // Keeps at most five entries: with five stored, the last is dropped before the new
                // one is inserted at index 0, leaving five.
                if (Configurator.Instance.MainSettings2.RecentProjects.Count == 5) Configurator.Instance.MainSettings2.RecentProjects.RemoveAt(4);
                Configurator.Instance.MainSettings2.RecentProjects.Insert(0, recentProject);
                // Writes the updated recent list through the configurator.
                Configurator.Instance.Save();
            }
        }
    }
}
