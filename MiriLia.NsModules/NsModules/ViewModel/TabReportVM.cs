using MiriLia.NsModules.Db;
using MiriLia.NsModules.Legacy;
using MiriLia.NsUtility;
using ResourceUtility = MiriLia.NsModules.ResourceDictionaries.Utility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The report tab: the report's properties and instruments, the sections added to it, and its
    /// export into a Word template (part 007's ExportManager).
    /// </summary>
    public partial class TabReportVM : ViewModelBase
    {
        private RelayCommand _esportaWordCommand;

        public TabReportVM(MainWindowViewModel mainVM)
        {
            MainVM = mainVM;
        }

        public MainWindowViewModel MainVM { get; }

        /// <summary>Asks for a Word template starting from a path; the chosen file, or empty (set by the report's view).</summary>
        public Func<string, string> SelectWordTemplateInvoke { get; set; } = path => ResourceUtility.GetOpenPath(path, string.Empty, "dotx", string.Empty, "Word (*.dotx;*.docx)|*.dotx;*.docx", false).FirstOrDefault() ?? string.Empty;
        public Func<string, string> SelectStdTemplateInvoke { get; set; } = path => ResourceUtility.GetOpenPath(path, string.Empty, "dotx", string.Empty, "Word (*.dotx;*.docx)|*.dotx;*.docx", false).FirstOrDefault() ?? string.Empty;
        /// <summary>The global spectra table as a spreadsheet (set by SpettriGlobaliControl).</summary>
        public Func<byte[]> GetExcelSpettriGlobali { get; set; }

        /// <summary>The settings of the open project's report (which its documents' instruments follow), kept with the project.</summary>
        public ReportConfig Config => MainVM.CurrentProject?.Reports.FirstOrDefault()?.Internal.Config ?? new();
        public List<StrumentoMisurazione> Strumentazione { get; set; } = new();
        /// <summary>The sections added to the report, in order.</summary>
        public List<ReportTemplate> Sezioni { get; } = new();

        public RelayCommand EsportaWordCommand => _esportaWordCommand ??= new RelayCommand(_ =>
        {
            var template = SelectWordTemplateInvoke(Config.DefaultTemplate ?? string.Empty);
            if (string.IsNullOrEmpty(template))
                return;
            var path = ResourceUtility.GetSaveAsPath(Config.Cliente ?? "Report", string.Empty, "Word (*.docx)|*.docx");
            if (!string.IsNullOrEmpty(path))
                EsportaWord(template, path);
        });

        /// <summary>Writes the report's fields and sections into the template and saves it at saveAsPath.</summary>
        public string EsportaWord(string templatePath, string saveAsPath)
        {
            var generale = NsReport.Intestazione(Config, Strumentazione);
            return new ExportManager(ExportType.ExportWordTemplate).ExportOnWordByTemplate(generale, Sezioni, saveAsPath, templatePath);
        }

        private RelayCommand _proprietàCommand;

        /// <summary>The report's properties and instruments in ReportPropertiesView (which reads the templates through this tab); OK keeps them for the export, the properties in the project's report.</summary>
        public RelayCommand ProprietàCommand => _proprietàCommand ??= new RelayCommand(_ =>
        {
            var view = new View.ReportPropertiesView(MainVM, Config);
            if (view.ShowDialog(System.Windows.Application.Current.MainWindow, MainVM) != true)
                return;
            var proprietà = (ReportPropertiesVM)view.DataContext;
            if (MainVM.CurrentProject.Reports.Count == 0)
                MainVM.CurrentProject.Reports.Add(new NsReport(new Report { CreationTime = DateTime.Now }, MainVM.CurrentProject, MainVM.License?.License));
            MainVM.CurrentProject.Reports[0].Internal.Config = proprietà.GetConfig();
            MainVM.CurrentProject.Status = ModifyStatus.Modified;
            Strumentazione = proprietà.Strumentazione.ToList();
        }, _ => MainVM.CurrentProject != null);
    }
}
