using System.Windows;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsEnvironment.View;
using MiriLia.NsEnvironment.ViewModel;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// The environment program's main window over its MainWindowViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindowViewModel ViewModel { get; } = new MainWindowViewModel();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = ViewModel;
        }

        /// <summary>After the splash the user signs in, then the licence is checked while the program runs.</summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var splash = new SplashScreen(this);
            splash.ShowSplashScreen();
            splash.CloseSplashScreen();
            SignIn();
        }

        private void SignIn()
        {
            new LicenseManagerView { DataContext = new LicenseManagerVM(Configurator.Instance.MainSettings2.UrlBase, string.Empty, ViewModel) }
                .ShowDialog(this, ViewModel);
            ViewModel.StartLicenseTick();
        }

        /// <summary>The new project is stored with its sessions and opened.</summary>
        private void MINewProject_Click(object sender, RoutedEventArgs e)
        {
            var vm = new NewProjectVM(ViewModel, null);
            if (new NewProjectView(vm).ShowDialog(this, ViewModel).GetValueOrDefault())
                ViewModel.ApriProgetto(new NsProject(TimeSerie.CreaProgetto(vm.GetProject(), vm.Dl5ToLoad)));
        }

        /// <summary>The stored project chosen (the licence enabling the environment module lists them) is opened.</summary>
        private void MIOpenProject_Click(object sender, RoutedEventArgs e)
        {
            var vm = new LoadProjectVM(ViewModel.License.License.EnabledModules.Ens, ViewModel, Db.Modules.NS3);
            if (new LoadProjectView(vm).ShowDialog(this, ViewModel).GetValueOrDefault() && vm.ProjectAccepted != null)
                ViewModel.ApriProgetto(vm.ProjectAccepted);
        }

        /// <summary>The settings of the project open; OK stores the project with them.</summary>
        private void MIProjectSettings_Click(object sender, RoutedEventArgs e)
        {
            var vm = new ProjectSettingsVM(ViewModel, ViewModel.CurrentProject?.Config);
            if (new ProjectSettingsView(vm).ShowDialog(this, ViewModel).GetValueOrDefault() && ViewModel.CurrentProject != null)
                ViewModel.SalvaProgetto();
        }

        /// <summary>The About screen shows the signed-in user's licence: without one the user signs in first.</summary>
        private void MIAbout_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.License.LoggedUser == null)
                SignIn();
            if (ViewModel.License.LoggedUser != null)
                new AboutView { DataContext = new AboutVM(ViewModel), Owner = this }.ShowDialog();
        }

        private void MIAppSettings_Click(object sender, RoutedEventArgs e)
        {
            new AppSettingsView(new AppSettingsVM(ViewModel)).ShowDialog(this, ViewModel);
        }
    }
}
