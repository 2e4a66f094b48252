using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>Picks sources (to show, or to merge under a new name) over a SelectSourcesVM.</summary>
    public partial class SelectSourcesView : OkCancelWindow
    {
        public SelectSourcesView(SelectSourcesVM vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
