using System.Windows;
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
            new LicenseManagerView { DataContext = new LicenseManagerVM(Configurator.Instance.MainSettings2.UrlBase, string.Empty, ViewModel) }
                .ShowDialog(this, ViewModel);
            ViewModel.StartLicenseTick();
        }
    }
}
