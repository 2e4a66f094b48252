using MiriLia.NsModules.Model;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The members of the main view model that both programs' screens share (issue 7 point 3): the project open and the measurement selected.</summary>
    public partial class MainWindowViewModel
    {
        private NsProject _currentProject;
        private Misura _misuraSelected;

        /// <summary>The project open (the one of the element selected in the project tree).</summary>
        public NsProject CurrentProject { get => _currentProject; set { _currentProject = value; OnPropertyChanged(nameof(CurrentProject)); } }

        /// <summary>The measurement selected in the project tree, null when none.</summary>
        public Misura MisuraSelected { get => _misuraSelected; set { _misuraSelected = value; OnPropertyChanged(nameof(MisuraSelected)); } }
    }
}
