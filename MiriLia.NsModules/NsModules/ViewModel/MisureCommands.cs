using System;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The commands of the results panel on the measurements of the project.</summary>
    public class MisureCommands
    {
        private readonly MainWindowViewModel _mainVM;

        public MisureCommands(MainWindowViewModel mainVM)
        {
            _mainVM = mainVM;
        }

        /// <summary>Redraws the project tree after the project changed (set by TreeViewProjectControl).</summary>
        public Action RefreshProject { get; set; }
    }
}
