using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for PartitionTooltipControl.xaml
    /// </summary>
    public partial class PartitionTooltipControl : UserControl
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public PartitionTooltipControl()
        {
            // The XAML defines only an empty Grid, so this control shows nothing of its own.
            InitializeComponent();
        }
    }
}
