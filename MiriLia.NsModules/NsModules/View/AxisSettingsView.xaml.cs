using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>The axis settings dialog of a measurement's plots.</summary>
    public partial class AxisSettingsView : OkCancelWindow
    {
        public AxisSettingsView(MainWindowViewModel mainVM, SetAxisScaleParameter par)
        {
            InitializeComponent();
            DataContext = mainVM.NewAxisSettingsVM(par);
        }

        public AxisSettingsVM ViewModel => DataContext as AxisSettingsVM;
    }
}
