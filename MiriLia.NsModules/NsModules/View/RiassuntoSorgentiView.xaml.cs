/*
 * Hosts a dialog that shows either a per-period sources view model or a summary view model, chosen
 * once in the constructor by a flag. In the per-period case the view model gets a callback that
 * opens a nested time-history configuration dialog. When the window is about to close, the live
 * view model is stored in the shared configurator's form settings and then saved.
 */
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// RiassuntoSorgentiView.xaml 的交互逻辑
    /// </summary>
    public partial class RiassuntoSorgentiView : OkCancelWindow
    {
        /// <summary>
        /// Casts DataContext on every read; the per-period view model derives from the summary one,
        /// so this getter serves both.
        /// </summary>
        public RiassuntoSorgentiVM ViewModel { get { return (RiassuntoSorgentiVM)DataContext; } }
        /// <summary>
        /// Read only when the window was built with perPeriod true; otherwise the cast fails.
        /// </summary>
        public SorgentiPerPeriodoVM ViewModelPerPeriodo { get { return (SorgentiPerPeriodoVM)DataContext; } }

        public RiassuntoSorgentiView(MainWindowViewModel mainVM, bool perPeriod)
        {
            InitializeComponent();
            if (perPeriod)
            {
                DataContext = new SorgentiPerPeriodoVM(mainVM);
                // Must follow the DataContext assignment, because the getter reads DataContext.
                ViewModelPerPeriodo.ConfiguraTimeHistory = ConfiguraTimeHistoryDlg;
            }
            else
            {
                DataContext = new RiassuntoSorgentiVM(mainVM, false, null);
            }
        }

        private ConfTimeHistoryFromSorgentiPerPeriodoVM ConfiguraTimeHistoryDlg( MainWindowViewModel mainVM, SorgentiPerPeriodoVM spp)
        {
            ConfTimeHistoryFromSorgentiPerPeriodoVM result = null;

            ConfTimeHistoryFromSorgentiPerPeriodoView dlg = new ConfTimeHistoryFromSorgentiPerPeriodoView(mainVM, spp);
            // The result stays null unless the nested dialog returns true, for example when it is
            // cancelled.
            if (dlg.ShowDialog(Window.GetWindow(this), mainVM) == true)
            {
                result = dlg.ViewModel;
            }

            return result;
        }

        private void OkCancelWindow_PreviewClosed(object sender, WindowPreviewClosedEventArgs e)
        {
            // The branch is chosen by the actual type of DataContext, so per-period settings skip
            // the id conversion below.
            if (DataContext is SorgentiPerPeriodoVM svm)
                Configurator.Instance.MainSettings2.FormsConfig.SorgentiPerPeriodo = svm;
            else
            {
                // Selected items are reduced to Id lists before storing; a null selection stays
                // null rather than becoming empty.
                ViewModel.SorgentiSelezionateId = ViewModel.SorgentiSelezionate?.Select(s => s.Id).ToList();
                ViewModel.MisureSelezionateId = ViewModel.MisureSelezionate?.Select(s => s.Id).ToList();
                Configurator.Instance.MainSettings2.FormsConfig.RiassuntoSorgenti = ViewModel;
            }
            // Runs after either branch, so every preview close writes the settings.
            Configurator.Instance.Save();
        }
    }
}
