using MiriLia.NsModules.Legacy;
using MiriLia.NsModules.NsEnvironment.ResourceDictionaries;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    public partial class MainWindow
    {
        /// <summary>
        /// The tabs' menu takes the "add to report" submenu (SubMenuAddToReport): its item shows the picture of the
        /// active window's plot with its caption (ReportGraficoVM, which also saves it as an image); OK puts it into the report.
        /// </summary>
        private void InitMenuReport()
        {
            var report = new SubMenuAddToReport { Header = "Add to report" };
            report.MIAddToDefReport.Header = "Plot of the window";
            report.MIAddToDefReport.Click += (s, e) => AggiungiGraficoAlReport();
            TabViste.ContextMenu.Items.Add(report);
        }

        private void AggiungiGraficoAlReport()
        {
            var vista = ViewModel.VistaAttiva2;
            if ((vista?.CurrentPlot as IPlotter)?.GetCurrentBitmap() is not System.Drawing.Bitmap immagine)
                return;
            var vm = new ReportGraficoVM(ViewModel, new Db.ReportGrafico { Name = vista.Name, Didascalia = vista.Name, ScreenShot = immagine });
            if (new OkCancelWindow { Title = vm.Header, Content = new ReportGraficoControl(), DataContext = vm }.ShowDialog(this, ViewModel) == true)
                ViewModel.TabReport.AggiungiAlReport(immagine, (sezione, grafico) => sezione.AggiungiGrafico(grafico, vm.Didascalia));
        }
    }
}
