using System.ComponentModel;
using System.Linq;
using System.Windows;
using MiriLia.NsEnvironment.View;
using MiriLia.NsEnvironment.ViewModel;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.NsIsolation.View
{
    using Modules = MiriLia.NsModules.Db.Modules;
    /// <summary>The dialogs of the main window's commands and the docking layout kept between runs.</summary>
    public partial class IsolationMainWindow
    {
        partial void Collega()
        {
            // The user signs in at the licence server first: the licence (its building module) and
            // the signed-in user are what the project lists and the cloud downloads go by.
            Loaded += (s, e) => new LicenseManagerView { DataContext = new LicenseManagerVM(Configurator.Instance.MainSettings2.UrlBase, string.Empty, ViewModel) }
                .ShowDialog(this, ViewModel);
            ViewModel.EditBuildingAction = building =>
            {
                var view = new BuildingSettingsView(ViewModel, building);
                return view.ShowDialog(this, ViewModel) == true ? view.ViewModel.GetBuilding() : null;
            };
            ViewModel.OpenProjectAction = () =>
            {
                var view = new LoadProjectView(new LoadProjectVM(ViewModel.License.License.EnabledModules.Sis, ViewModel, Modules.NsBuilding));
                return view.ShowDialog(this, ViewModel) == true ? view.ViewModel.ProjectAccepted : null;
            };
            ViewModel.ProcessingTab.RemoveMeasurementsAction = () =>
            {
                var view = new RemoveMeasurementView(ViewModel);
                if (view.ShowDialog(this, ViewModel) == true && ViewModel.ProjectVM.CurrentProject is { } project)
                {
                    project.RemoveMeasurements(view.ViewModel.SelectedMeasurments.ToList());
                    ViewModel.ProcessingTab.SetMeasurements(project.NsDocs);
                }
            };
            // A new document host replaces the old one with its panes; it hands its delegates to
            // the view model as soon as it gets the window's DataContext.
            ViewModel.CloseAllPanesAction = () => Docking.DocumentHost = new DocumentHostControl();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            (Docking.DocumentHost as DocumentHostControl)?.SaveLayout();
            // The spectral panes share one layout (SpectralResult): the one shown keeps it.
            TreeHelper.FindChildren<ProcessingPlotSpectralControl>(Docking).FirstOrDefault()?.SaveLayout();
        }
    }
}
