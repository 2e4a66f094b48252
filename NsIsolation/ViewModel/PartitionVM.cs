/*
 * Gives isolation sub-view-models a shared base holding the main view model and the current
 * project's Id; PartitionVM adds the BuildingPartition it wraps.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;
using System.Windows;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class PartitionVM : MainVMPartBase
    {
        public PartitionVM(IsolationMainVM mainVM, BuildingPartition bp)
            : base(mainVM)
        {
            this.Divisore = bp;
        }

        public BuildingPartition Divisore { get; set; }
    }
    public class MainVMPartBase: ViewModelBase
    {
        public string ProjectId { get; set; } = string.Empty;
        public MainVMPartBase(IsolationMainVM mainVM)
        {
            MainVM = mainVM;
            // ProjectId is read once here: it stays empty if no project is loaded.
            if (mainVM.CurrentProject != null)
                ProjectId = mainVM.CurrentProject.Id;
        }
        public IsolationMainVM MainVM { get; set; }
    }
}
