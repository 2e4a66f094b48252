using MiriLia.NsModules.Legacy;
using MiriLia.NsModules.NsEnvironment.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    public partial class MainWindow
    {
        /// <summary>
        /// The tabs' menu takes the "add to report" submenu (SubMenuAddToReport): its item puts the picture of the
        /// active window's plot, named after the window, into the report.
        /// </summary>
        private void InitMenuReport()
        {
            var report = new SubMenuAddToReport { Header = "Add to report" };
            report.MIAddToDefReport.Header = "Plot of the window";
            report.MIAddToDefReport.Click += (s, e) =>
                ViewModel.TabReport.AggiungiAlReport((ViewModel.VistaAttiva2?.CurrentPlot as IPlotter)?.GetCurrentBitmap(), (sezione, grafico) => sezione.AggiungiGrafico(grafico, ViewModel.VistaAttiva2.Name));
            TabViste.ContextMenu.Items.Add(report);
        }
    }
}
