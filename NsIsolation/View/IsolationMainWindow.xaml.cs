using System.Windows;
using MiriLia.NsModules.NsIsolation.ViewModel;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// NsIsolation's main window: the building tree, the measurement list, the report tree, the
    /// cursor pane and the document host, over the IsolationMainVM it creates.
    /// </summary>
    public partial class IsolationMainWindow : Window
    {
        public IsolationMainVM ViewModel { get; }

        public IsolationMainWindow()
        {
            ViewModel = new IsolationMainVM();
            DataContext = ViewModel;
            InitializeComponent();
        }
    }
}
