using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for ToolBarButton.xaml
    /// </summary>
    public partial class ToolBarButton : UserControl
    {
        /// <summary>
        /// Reusable toolbar button; layout is defined in XAML.
        /// </summary>
        public ToolBarButton()
        {
            InitializeComponent();
        }
    }
}
