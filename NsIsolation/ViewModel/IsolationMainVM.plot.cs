using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    /// <summary>The axis settings of the processing plots (issue 10 point 1).</summary>
    public partial class IsolationMainVM
    {
        /// <summary>The axis dialog of the processing plots starts from the measurement selected and its histogram.</summary>
        public override MiriLia.NsModules.ViewModel.AxisSettingsVM NewAxisSettingsVM(SetAxisScaleParameter par) => new IsolationAxisSettingsVM(this, par);
    }
}
