using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>The settings of an automatic source search, with the band thresholds of BandSourceSelectorControl.</summary>
    public partial class ConfRicercaSorgentiAutoControl : UserControl
    {
        public ConfRicercaSorgentiAutoControl()
        {
            InitializeComponent();
        }
    }
}
