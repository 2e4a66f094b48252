using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The axis settings of the plots.</summary>
    public partial class MainWindowViewModel
    {
        /// <summary>The view model of the axis settings dialog of this program's plots (the program's own kind of it).</summary>
        public virtual AxisSettingsVM NewAxisSettingsVM(SetAxisScaleParameter par) => new AxisSettingsVM(this, par);
    }
}
