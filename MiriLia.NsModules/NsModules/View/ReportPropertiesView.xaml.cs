using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Dialog over ReportPropertiesVM: what a report states about the survey (client, operator,
    /// conditions, measuring system and its instruments, templates).
    /// </summary>
    public partial class ReportPropertiesView : OkCancelWindow
    {
        public ReportPropertiesView(MainWindowViewModel mainVM, ReportConfig config)
        {
            InitializeComponent();
            DataContext = new ReportPropertiesVM(mainVM, config);
        }
    }
}
