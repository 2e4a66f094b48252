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
            // The time-history table asks the application for the format of its instants.
            if (Application.Current != null)
                Application.Current.Resources["StringFormatTimeTime"] = ResourceDictionaries.Utility.LoadString("StringFormatTimeTime");
            ViewModel = new IsolationMainVM();
            DataContext = ViewModel;
            InitializeComponent();
            Collega();
        }

        /// <summary>Gives the view model the dialogs its commands open.</summary>
        partial void Collega();
    }
}
