using System.Collections.Generic;
using System.Linq;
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
        public MainWindowViewModel ViewModel { get; } = new MainWindowViewModel { Module = ModulesEnum.NS3 };

        public MainWindow()
        {
            InitializeComponent();
            DataContext = ViewModel;
            InitTabViste();
            InitMenuAlbero();
            InitMenuReport();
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

        /// <summary>
        /// Joins the project tree (selection, double click opening a window on a measurement, expand and collapse
        /// from the View menu), the tabs of the analysis windows and the table view with the main view model.
        /// </summary>
        private void InitTabViste()
        {
            ViewModel.NuovoTabPlot = vista =>
            {
                var plot = new MainPlotControl { DataContext = ViewModel };
                TabViste.Items.Add(new System.Windows.Controls.TabItem { Header = vista.Name, Content = plot, Tag = vista });
                return plot;
            };
            ViewModel.TabViste2.CollectionChanged += (s, e) =>
            {
                foreach (NsVistaBase vista in e.OldItems ?? new List<NsVistaBase>())
                    foreach (var tab in TabViste.Items.OfType<System.Windows.Controls.TabItem>().Where(t => t.Tag == vista).ToList())
                        TabViste.Items.Remove(tab);
                foreach (NsVistaBase vista in e.NewItems ?? new List<NsVistaBase>())
                    ViewModel.CreaPlotVista(vista);
            };
            ViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(MainWindowViewModel.VistaAttiva2))
                    TabViste.SelectedItem = TabViste.Items.OfType<System.Windows.Controls.TabItem>().FirstOrDefault(t => t.Tag == ViewModel.VistaAttiva2);
            };
            TreeProjects.TreeViewProjects_SelectionChangedEvent += (s, e) => ViewModel.SelezionaElemento(TreeProjects.TreeViewProjects_SelectedItem);
            TreeProjects.TreeViewProjects_ItemDoubleClickEvent += (s, e) =>
            {
                if (ViewModel.SelectedItem is Misura misura)
                    ViewModel.ApriVista(misura);
            };
            MenuVisualizza.MIExpandTreeview.Click += (s, e) => ViewModel.ProjectVM.ExpandOrCollapseAll?.Invoke("E");
            MenuVisualizza.MICollapseTreeview.Click += (s, e) => ViewModel.ProjectVM.ExpandOrCollapseAll?.Invoke("C");
            MenuVisualizza.MITableView.Click += (s, e) => ViewModel.IsTableView = !ViewModel.IsTableView;
            TabellaVista.Grid.ItemsSource = ViewModel.PlotTable.TimeHistory;
            ViewModel.PlotTable.PropertyChanged += (s, e) => MostraTabella();
            ViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(MainWindowViewModel.IsTableView))
                    TabellaVista.Visibility = ViewModel.IsTableView ? Visibility.Visible : Visibility.Collapsed;
            };
        }

        /// <summary>The table of the active view: the time, then a column per measurement (the first value of each row).</summary>
        private void MostraTabella()
        {
            var grid = TabellaVista.Grid;
            grid.Columns.Clear();
            grid.Columns.Add(new Telerik.Windows.Controls.GridViewDataColumn { Header = "Time", DataMemberBinding = new System.Windows.Data.Binding("TimeStamp") });
            for (int i = 0; i < ViewModel.PlotTable.Headers.Count; i++)
                grid.Columns.Add(new Telerik.Windows.Controls.GridViewDataColumn { Header = ViewModel.PlotTable.Headers[i], DataMemberBinding = new System.Windows.Data.Binding($"Values[{i}].CellValue[0]") });
            grid.ItemsSource = ViewModel.PlotTable.TimeHistory;
        }

        private void TabViste_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == TabViste && TabViste.SelectedItem is System.Windows.Controls.TabItem tab)
                ViewModel.SelezionaVista((NsVistaBase)tab.Tag);
        }
    }
}
