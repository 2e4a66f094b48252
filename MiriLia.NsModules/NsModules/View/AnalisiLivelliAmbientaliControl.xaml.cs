using MiriLia.NsModules.ViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

// L'elemento di modello Controllo utente è documentato all'indirizzo https://go.microsoft.com/fwlink/?LinkId=234236

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Utilizzare questo controllo utente per la creazione di un nuovo report per l'analisi dei livelli ambientali
    /// </summary>
    public partial class AnalisiLivelliAmbientaliControl : UserControl
    {
        public AnalisiLivelliAmbientaliControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is AnalisiLivelliAmbientaliVM vm)
            {
                // The control rebinds itself to the most recent report; Last throws if Reports is
                // empty.
                DataContext = vm.Reports.Last<LivelliAmbientaliReportVM>();
            }
        }

        private void TextBlock_Click(object sender, RoutedEventArgs e)
        {
            ;
        }

        private void RiepilogoImpulsiControl_Click(object sender, RoutedEventArgs e)
        {
            // The impulses of the selected document hour by hour (ImpulsiViewControl with its ImpulsePerPeriodControl).
            if (DataContext is LivelliAmbientaliReportVM report && report.MainVM.SelectedDocument?.SorgenteImpulsi is NsSorgente impulsi)
            {
                var vista = new ImpulsiViewControl();
                vista.PerPeriodo.Plot = new ScottPlotImpulsePerPeriod(vista.PerPeriodo.PlotControl);
                vista.PerPeriodo.Plot.PlotImpulsi(impulsi.Sorgente, System.TimeSpan.FromHours(1));
                new Window { Content = vista, Owner = Window.GetWindow(this), Title = impulsi.Name, Width = 600, Height = 400 }.Show();
            }
        }
        
    }
}
