using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>The colour scale settings of a sonogram (SpectralColorMapVM.GetColorIntensities' dialog).</summary>
    public partial class ColorbarSettingsControl : UserControl
    {
        public ColorbarSettingsControl()
        {
            InitializeComponent();
        }
    }
}
