using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsEnvironment.ViewModel
{
    /// <summary>The settings state that every settings dialog shares: the percentiles edited.</summary>
    public class AppSettingsBaseVM : ViewModelBase
    {
        public PercentiliGridVM PercentiliVM { get; set; }
    }
}
