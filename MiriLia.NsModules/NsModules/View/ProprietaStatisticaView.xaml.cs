using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>The dialog of the look of a statistic drawn (ProprietàStatisticaVisualizzataVM): OK applies it.</summary>
    public partial class ProprietaStatisticaView : ResourceDictionaries.View.OkCancelWindow
    {
        public ProprietaStatisticaView(ProprietàStatisticaVisualizzataVM vm)
        {
            InitializeComponent();
            DataContext = vm;
            OkCommand = vm.OkCommand;
        }
    }
}
