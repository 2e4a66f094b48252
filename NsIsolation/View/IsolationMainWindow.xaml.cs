using System;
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
            // The shared strings are application resources (e.g. StringFormatTimeTime, which the
            // time-history table asks the application for).
            Application.Current?.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("/MiriLia.NsModules;component/ResourceDictionaries/Strings.xaml", UriKind.Relative)
            });
            ViewModel = new IsolationMainVM();
            DataContext = ViewModel;
            InitializeComponent();
            Collega();
        }

        /// <summary>Gives the view model the dialogs its commands open.</summary>
        partial void Collega();
    }
}
