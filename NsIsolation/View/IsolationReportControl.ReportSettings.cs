using System.Windows;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.NsIsolation.View
{
    public partial class IsolationReportControl
    {
        /// <summary>
        /// The report tree's settings command shows the report properties dialog over the report's
        /// ReportConfig; OK gives back the edited config, Cancel null.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is IsolationMainVM vm)
            {
                vm.ProjectVM.Report.OpenReportSettings = (mainVM, config) =>
                {
                    var view = new ReportPropertiesView(mainVM, config);
                    return view.ShowDialog(Window.GetWindow(this), mainVM) == true ? ((ReportPropertiesVM)view.DataContext).GetConfig() : null;
                };
            }
        }
    }
}
