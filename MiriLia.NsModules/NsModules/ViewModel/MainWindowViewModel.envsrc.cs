using System.Windows;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.View;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The sources screens of the environment program (issue 13 points 2, 3, 7): events table, summaries, source operations.</summary>
    public partial class MainWindowViewModel
    {
        private RelayCommand _tabellaEventiCommand;

        /// <summary>The source given (an NsSorgente) in its editor, with its events table and LAeq,TR; the window's owner is the main window.</summary>
        public RelayCommand TabellaEventiCommand => _tabellaEventiCommand ??= new RelayCommand(p =>
            new OkCancelWindow { Content = new SorgenteControl { Sorgente = (NsSorgente)p }, Title = ((NsSorgente)p).Name }.Show(Application.Current.MainWindow),
            p => p is NsSorgente && CurrentProject != null);
    }
}
