using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>The project settings dialog over ProjectSettingsVM: OK writes them into the project's settings.</summary>
    public partial class ProjectSettingsView : ResourceDictionaries.View.OkCancelWindow
    {
        public ProjectSettingsView(ProjectSettingsVM vm)
        {
            InitializeComponent();
            DataContext = vm;
            OkCommand = vm.OkCommand;
        }
    }
}
