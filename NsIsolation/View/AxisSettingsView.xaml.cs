/*
 * Axis settings dialog that seeds its AxisSettingsVM with the given settings, or with null when
 * those settings are unusable.
 */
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
            // Settings are passed on only when present and when their frequency abscissa starts
            // above zero. For example, a Start of 0 or a null settings object sends null to the
            // view model.
            AxisSettings initSettings = settings != null && settings.LevelsSettings.AscissaFrequenza.Start > 0 ? settings : null;
            DataContext = new AxisSettingsVM(mainVM, initSettings);
        }
        #endregion

        /// <summary>A typed reverberation level range is checked against the plot's levels when its box loses the focus.</summary>
        private void AxisTextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e) => ViewModel?.TextBoxChanged.Execute(e);

        #region Properties
        /// <summary>
        /// Returns null when DataContext is not an AxisSettingsVM, which is why the lost-focus
        /// handler uses a null-conditional call.
        /// </summary>
        new public AxisSettingsVM ViewModel => DataContext as AxisSettingsVM;
        #endregion
    }
}
