using System.Windows;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// The project to open, chosen among the stored ones; OK records it among the recent projects
    /// (LoadProjectVM.CloseCommand).
    /// </summary>
    public partial class LoadProjectView : OkCancelWindow
    {
        public LoadProjectVM ViewModel => DataContext as LoadProjectVM;

        public LoadProjectView(LoadProjectVM vm)
        {
            InitializeComponent();
            DataContext = vm;
            OkCommand = new RelayCommand(p => vm.CloseCommand_Execute(true), p => vm.CanAccept);
        }

        private void ProjectsTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ViewModel.SelectedProject = e.NewValue as NsProjectHierarchy;
        }
    }
}
