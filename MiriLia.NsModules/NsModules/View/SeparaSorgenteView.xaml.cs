using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>Asks the name under which a part of a source becomes a new source, over a SeparaSorgenteVM.</summary>
    public partial class SeparaSorgenteView : OkCancelWindow
    {
        public SeparaSorgenteView(SeparaSorgenteVM vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
