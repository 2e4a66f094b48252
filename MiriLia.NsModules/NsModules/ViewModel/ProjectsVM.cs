using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries.ViewModel;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The projects open in the environment program (MainWindowViewModel.ProjectVM): closing the
    /// current one after asking the user, and the event set while no project is being saved.
    /// </summary>
    public partial class ProjectsVM : ViewModelBase
    {
        private readonly MainWindowViewModel _mainVM;

        public ProjectsVM(MainWindowViewModel mainVM)
        {
            _mainVM = mainVM;
        }

        private RelayCommand _importDemoProjectsCommand;

        /// <summary>
        /// Stores the demo projects shipped beside the program (Demo/*.json, each a stored project; none where that folder isn't shipped)
        /// while the busy window given as parameter shows busy; it lists them again when no longer busy.
        /// </summary>
        public RelayCommand ImportDemoProjectsCommand => _importDemoProjectsCommand ??= new RelayCommand(p =>
        {
            var window = p as IBusyWindow;
            if (window != null) window.IsBusy = true;
            try
            {
                var folder = Path.Combine(AppContext.BaseDirectory, "Demo");
                if (!Directory.Exists(folder)) return;
                using var session = TimeSerie.OpenSession();
                foreach (var file in Directory.EnumerateFiles(folder, "*.json"))
                    TimeSerie.SaveProject(JsonConvert.DeserializeObject<Project>(File.ReadAllText(file)), false, session);
                TimeSerie.SaveChanges(session);
            }
            finally
            {
                if (window != null) window.IsBusy = false;
            }
        }, p => true);

        /// <summary>The projects open in the program.</summary>
        public ObservableCollection<NsProject> Projects { get; } = new ObservableCollection<NsProject>();

        /// <summary>Set while no project is being saved.</summary>
        public ManualResetEvent EventProjectSaved { get; } = new ManualResetEvent(true);

        /// <summary>Asks the user (message); on yes the current project is stored and closed.</summary>
        public bool GentlyClose(string message)
        {
            if (!_mainVM.ShowConfirm(message))
                return false;
            EventProjectSaved.Reset();
            try
            {
                if (_mainVM.CurrentProject != null)
                {
                    _mainVM.SalvaProgetto();
                    _mainVM.TabRisultati.RemoveProject(_mainVM.CurrentProject);
                    _mainVM.Projects.Remove(_mainVM.CurrentProject.Id);
                    Projects.Remove(_mainVM.CurrentProject);
                    _mainVM.CurrentProject = null;
                }
            }
            finally
            {
                EventProjectSaved.Set();
            }
            return true;
        }
    }
}
