using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>The measuring-system editor over ConfStrumentazioneVM (opened by ReportPropertiesView).</summary>
    public partial class ConfStrumentazioneControl : UserControl
    {
        public ConfStrumentazioneControl()
        {
            InitializeComponent();
        }

        /// <summary>A certificate's validity changed: the sound level meter's passes to its chain.</summary>
        private void Durata_Changed(object sender, System.Windows.RoutedEventArgs e) =>
            (DataContext as ViewModel.ConfStrumentazioneVM)?.DurataCertificatoChangedCommand.Execute(((System.Windows.FrameworkElement)sender).DataContext);
    }
}
