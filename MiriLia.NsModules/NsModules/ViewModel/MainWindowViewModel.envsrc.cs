using System.Windows;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.View;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The sources screens of the environment program (issue 13 points 2, 3, 7): events table, summaries, source operations.</summary>
    public partial class MainWindowViewModel
    {
        private RelayCommand _tabellaEventiCommand;
        private RelayCommand _riassuntoSorgentiCommand;
        private RelayCommand _riassuntoSorgentiPerPeriodoCommand;

        /// <summary>The source given (an NsSorgente) in its editor, with its events table and LAeq,TR; the window's owner is the main window.</summary>
        public RelayCommand TabellaEventiCommand => _tabellaEventiCommand ??= new RelayCommand(p =>
            new OkCancelWindow { Content = new SorgenteControl { Sorgente = (NsSorgente)p }, Title = ((NsSorgente)p).Name }.Show(Application.Current.MainWindow),
            p => p is NsSorgente && CurrentProject != null);

        /// <summary>The summary of the levels of the project's sources.</summary>
        public RelayCommand RiassuntoSorgentiCommand => _riassuntoSorgentiCommand ??= new RelayCommand(_ =>
            new RiassuntoSorgentiView(this, false).ShowDialog(Application.Current.MainWindow, this), _ => CurrentProject != null);

        /// <summary>The summary of the levels of the project's sources period by period.</summary>
        public RelayCommand RiassuntoSorgentiPerPeriodoCommand => _riassuntoSorgentiPerPeriodoCommand ??= new RelayCommand(_ =>
            new RiassuntoSorgentiView(this, true).ShowDialog(Application.Current.MainWindow, this), _ => CurrentProject != null);

        /// <summary>
        /// Draws the series: in a new view named nome (the first series waiting to be loaded in it), or
        /// over the plot of the active view.
        /// </summary>
        public void MostraSerie(List<TimeHistory> serie, bool nuovaVista, string nome)
        {
            if (serie.Count == 0)
                return;
            if (nuovaVista)
                CreateAndAddNewVista(new NsVista { Id = Guid.NewGuid().ToString(), Name = nome }, serie[0], true);
            var um = VistaAttiva?.UnitàDiMisura ?? Db.UnitàDiMisura.dB;
            for (int i = 0; i < serie.Count; i++)
                Plot?.ScottPlott?.TimeHistory(serie[i], serie[i].Name, serie[i].Name, new List<Db.Cursor>(), serie[i].Period, um, clear: nuovaVista && i == 0);
        }
    }
}
