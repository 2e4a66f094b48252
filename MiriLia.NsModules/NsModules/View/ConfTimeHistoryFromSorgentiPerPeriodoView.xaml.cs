using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>Chooses the levels, sources and measurements a time history of the periods shows (all chosen at first).</summary>
    public partial class ConfTimeHistoryFromSorgentiPerPeriodoView : OkCancelWindow
    {
        public ConfTimeHistoryFromSorgentiPerPeriodoView(MainWindowViewModel mainVM, SorgentiPerPeriodoVM spp)
        {
            InitializeComponent();
            DataContext = new ConfTimeHistoryFromSorgentiPerPeriodoVM(mainVM, spp);
        }

        public ConfTimeHistoryFromSorgentiPerPeriodoVM ViewModel => (ConfTimeHistoryFromSorgentiPerPeriodoVM)DataContext;
    }
}
