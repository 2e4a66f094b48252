using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>Settings of the minimum sonogram and of the prominence filter; OK keeps them for the next time.</summary>
    public partial class ConfRicercaTonaliView : OkCancelWindow
    {
        public ConfRicercaTonaliView(MainWindowViewModel mainVM, bool showFilters, bool showMinimi, string sorgenteId)
        {
            InitializeComponent();
            DataContext = new ConfRicercaTonaliVM(mainVM, showFilters, showMinimi, sorgenteId);
            OkCommand = new RelayCommand(_ => ViewModel.OnClose());
        }

        public ConfRicercaTonaliVM ViewModel => (ConfRicercaTonaliVM)DataContext;
    }
}
