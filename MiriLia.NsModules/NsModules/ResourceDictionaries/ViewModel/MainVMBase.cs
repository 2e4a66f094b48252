using System.Collections.Generic;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Licenze;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ResourceDictionaries.ViewModel
{
    /// <summary>
    /// Base of the programs' main view models.
    /// </summary>
    public class MainVMBase : ViewModelBase
    {
        // CommandManager keeps its handlers weakly: this one lives as long as the program, so the commands are asked again after each input
        private static readonly System.EventHandler _requery = (s, e) => RelayCommand.InvalidateRequerySuggested();

        static MainVMBase()
        {
            System.Windows.Input.CommandManager.RequerySuggested += _requery;
        }

        /// <summary>The signed-in user and what the licence grants.</summary>
        public NsLicense License { get; set; } = new NsLicense();

        /// <summary>The program this main view model runs.</summary>
        public ModulesEnum Module { get; set; }

        /// <summary>Ids of the projects open in the program.</summary>
        public List<string> Projects { get; } = new List<string>();
    }
}
