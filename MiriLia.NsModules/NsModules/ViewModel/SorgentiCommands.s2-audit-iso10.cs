using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    public partial class SorgentiCommands
    {
        private RelayCommand _ricercaSorgentiCommand;

        /// <summary>Runs the source search of the plot shown (NsIsolation's processing plot masks its window with it).</summary>
        public RelayCommand RicercaSorgentiCommand => _ricercaSorgentiCommand ??= new RelayCommand(
            p => RicercaSorgentiAction?.Invoke(_mainVM, false, false, null, null, false), p => RicercaSorgentiAction != null);
    }
}
