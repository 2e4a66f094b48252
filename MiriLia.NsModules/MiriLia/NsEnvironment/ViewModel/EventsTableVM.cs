using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using Telerik.Windows.Data;

namespace MiriLia.NsEnvironment.ViewModel
{
    /// <summary>
    /// A table of the events of a document for a measured parameter: here the intervals of the document's
    /// sources; derived tables list their own kind of event.
    /// </summary>
    public class EventsTableVM : MainVMPartBase
    {
        private RadObservableCollection<object> _eventi = new();

        public EventsTableVM(MainWindowViewModel mainVM, NsDocument document, string parameterName) : base(mainVM)
        {
            SetTable(document, parameterName);
        }

        public NsDocument Document { get; private set; }
        public string ParameterName { get; private set; }

        public RadObservableCollection<object> Eventi { get => _eventi; set { _eventi = value; OnPropertyChanged(nameof(Eventi)); } }

        /// <summary>Fills the table with the events of doc for parameterName (the document and parameter it has when null).</summary>
        public virtual void SetTable(NsDocument? doc = null, string? parameterName = null)
        {
            Document = doc ?? Document;
            ParameterName = parameterName ?? ParameterName;
            Eventi = [.. Document?.Sorgenti.SelectMany(s => s.Intervalli) ?? []];
        }
    }
}
