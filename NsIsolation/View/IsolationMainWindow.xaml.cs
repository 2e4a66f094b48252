using System.Windows;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// NsIsolation's main window: the building tree, the measurement list, the report tree, the
    /// cursor pane and the document host, over an IsolationMainVM.
    /// </summary>
    public partial class IsolationMainWindow : Window
    {
        public IsolationMainWindow()
        {
            InitializeComponent();
        }
    }
}
