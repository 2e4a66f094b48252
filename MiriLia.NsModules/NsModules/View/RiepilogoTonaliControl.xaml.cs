using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for RiepilogoTonaliControl.xaml
    /// </summary>
    public partial class RiepilogoTonaliControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; all behaviour comes from bindings.
        /// </summary>
        public RiepilogoTonaliControl()
        {
            InitializeComponent();
        }
    }
}
