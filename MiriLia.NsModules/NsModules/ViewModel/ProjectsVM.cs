using System.Threading;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The projects open in the environment program (MainWindowViewModel.ProjectVM): closing the
    /// current one after asking the user, and the event set while no project is being saved.
    /// Written by env (issue 12) for the About screen's update download, since ui had not yet.
    /// </summary>
    public class ProjectsVM : ViewModelBase
    {
        private readonly MainWindowViewModel _mainVM;

        public ProjectsVM(MainWindowViewModel mainVM)
        {
            _mainVM = mainVM;
        }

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
                    _mainVM.Projects.Remove(_mainVM.CurrentProject.Id);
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
