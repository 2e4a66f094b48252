using System.Collections.ObjectModel;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// A table of a plot's values: one row per timestamp, one cell per column after the time column.
    /// </summary>
    public partial class PlotTableVM : MainVMPartBase
    {
        private List<string> _headers = new List<string>();
        private ObservableCollection<NsTablePlot> _timeHistory = new ObservableCollection<NsTablePlot>();

        public PlotTableVM(MainWindowViewModel mainVM) : base(mainVM) { }

        public List<string> Headers
        {
            get { return _headers; }
            set { _headers = value; OnPropertyChanged("Headers"); }
        }

        public ObservableCollection<NsTablePlot> TimeHistory
        {
            get { return _timeHistory; }
            set { _timeHistory = value; OnPropertyChanged("TimeHistory"); }
        }

        private Action<List<string>, List<string>, string, List<string>> _setTableColumns;

        /// <summary>
        /// Set by the view: builds the grid's columns from the headers (with the event headers, the
        /// unit header and values when the table has them); the columns are built when it is set.
        /// </summary>
        public Action<List<string>, List<string>, string, List<string>> SetTableColumns
        {
            get => _setTableColumns;
            set { _setTableColumns = value; value?.Invoke(Headers, new List<string>(), string.Empty, new List<string>()); }
        }
    }
}
