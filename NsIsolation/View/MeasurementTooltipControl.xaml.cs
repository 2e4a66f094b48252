using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for MeasurementTooltipControl.xaml
    /// </summary>
    public partial class MeasurementTooltipControl : UserControl
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public MeasurementTooltipControl()
        {
            // The XAML defines only an empty Grid, so this control shows nothing of its own.
            InitializeComponent();
        }
    }
}
