using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.Model.Settings.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.Model;


namespace MiriLia.NsModules.NsIsolation.View
{
    public partial class AxisSettingsView : OkCancelWindow
    {
        #region Constructors
        public AxisSettingsView(IsolationMainVM mainVM, AxisSettings settings)
        {
            InitializeComponent();
            // Settings whose frequency axis start is not positive are replaced by null, so the
            // view model falls back to its own starting values.
            AxisSettings initSettings = settings != null && settings.LevelsSettings.AscissaFrequenza.Start > 0 ? settings : null;
            DataContext = new AxisSettingsVM(mainVM, initSettings);
        }
        #endregion

        #region Properties
        new public AxisSettingsVM ViewModel => DataContext as AxisSettingsVM;
        #endregion
    }
}
