using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.View
{
    /// <summary>The span of a cloud session to download, chosen before the download.</summary>
    public partial class PreviewMisuraView : ResourceDictionaries.View.OkCancelWindow
    {
        public PreviewMisuraView(NoiseStudioVM noiseStudio, NsSoundSession session)
        {
            InitializeComponent();
            DataContext = new PreviewMisuraVM(noiseStudio, session);
        }

        public PreviewMisuraVM ViewModel => (PreviewMisuraVM)DataContext;
    }
}
