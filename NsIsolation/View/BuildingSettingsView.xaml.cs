/*
 * Building settings dialog that wraps the given building and main view model in a
 * BuildingSettingsVM and uses it as its DataContext.
 */
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.Model.Settings.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;


namespace MiriLia.NsModules.NsIsolation.View
{
    public partial class BuildingSettingsView : OkCancelWindow
    {
        #region Constructors
        public BuildingSettingsView(IsolationMainVM mainVM, Building building)
        {
            InitializeComponent();
            DataContext = new BuildingSettingsVM(mainVM, building);
        }
        #endregion

        #region Properties
        /// <summary>
        /// A direct cast, so it throws InvalidCastException if DataContext has been replaced by an
        /// object of another type.
        /// </summary>
        new public BuildingSettingsVM ViewModel => (BuildingSettingsVM)DataContext;
        #endregion
    }
}
