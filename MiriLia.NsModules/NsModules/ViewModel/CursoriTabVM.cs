using System.Collections.ObjectModel;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The cursor tab: the cursors of the analysis window open.</summary>
    public class CursoriTabVM : ViewModelBase
    {
        private ObservableCollection<NsCursor> _cursori = new ObservableCollection<NsCursor>();

        public CursoriTabVM(MainWindowViewModel mainVM)
        {
            MainVM = mainVM;
        }

        public MainWindowViewModel MainVM { get; }

        public ObservableCollection<NsCursor> Cursori { get => _cursori; set { _cursori = value; OnPropertyChanged(nameof(Cursori)); } }

        /// <summary>The last analysis window has closed: no cursors are left to show.</summary>
        public void CloseVista()
        {
            Cursori = new ObservableCollection<NsCursor>();
        }
    }
}
