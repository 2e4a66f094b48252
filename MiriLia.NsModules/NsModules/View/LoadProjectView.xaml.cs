/*
 * Shows a LoadProjectVM as its DataContext. The tree's selection becomes the view model's selected
 * project. OK runs the view model's close command with true before the base window's OK handling.
 */
using System.Windows;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// The open-project dialog over LoadProjectVM: OK records the chosen project among the recent ones.
    /// </summary>
    public partial class LoadProjectView : ResourceDictionaries.View.OkCancelWindow
    {
        public LoadProjectView(LoadProjectVM vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        protected override void okButton_Click(object sender, RoutedEventArgs e)
        {
            ((LoadProjectVM)DataContext).CloseCommand.Execute(true);
            base.okButton_Click(sender, e);
        }

        /// <summary>
        /// A cleared selection, or an item that is not an NsProjectHierarchy, sets SelectedProject
        /// to null.
        /// </summary>
        private void TreeProjects_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((LoadProjectVM)DataContext).SelectedProject = e.NewValue as NsProjectHierarchy;
        }
    }
}
