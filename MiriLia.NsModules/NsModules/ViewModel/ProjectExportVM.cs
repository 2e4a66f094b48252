/*
 * Exports the current project as a byte payload and prepares a new report for it. When a project
 * is loaded, it is serialized to JSON, converted to XML, wrapped in fixed markup and UTF-8
 * encoded. The report is created even when no project is loaded.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using Newtonsoft.Json;
using System.IO;
using System.Text;
using System.Xml;

namespace MiriLia.NsModules.ViewModel
{
    public class ProjectExportVM : ViewModelBase
    {
        private MainWindowViewModel _mainVM;

        private bool _isBusy;
        public string ProjectJson { get; private set; } = string.Empty;

        public byte[] ProjectBytes { get; private set; } = new byte[0];

        public ProjectExportVM() { }

        public ProjectExportVM(MainWindowViewModel mainVM)
        {

            _mainVM = mainVM;
            if (_mainVM.CurrentProject?.Project != null)
            {
                using (StringWriter sw = new StringWriter())
                {
                    // The project is wrapped under a single property named after the project,
                    // because Json.NET's DeserializeXmlNode needs one root property to use as the
                    // XML root element.
                    ProjectJson = $"{{\"{_mainVM.CurrentProject.Name}\": {System.Text.Json.JsonSerializer.Serialize(_mainVM.CurrentProject)}}}";
                    XmlDocument xmlDoc = JsonConvert.DeserializeXmlNode(ProjectJson);

                    string full = "<html><xml id=pippo>" + xmlDoc.InnerXml + "</pippo></xml></html>";
                    ProjectBytes = Encoding.UTF8.GetBytes(full);
                }
            }

            // Each export gets a fresh report with a new GUID and the local creation time. It is
            // marked as the current report.
            Report = new NsReport(new Report() { Id = Guid.NewGuid().ToString(), CreationTime = DateTime.Now }, _mainVM.CurrentProject, mainVM.License.License) { IsCurrentReport = true };
        }

        public bool CanAccept { get { return true; } }

        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); } }


        public NsReport Report { get; set; }
    }
}
