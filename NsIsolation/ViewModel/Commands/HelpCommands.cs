using System;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Commands
{
    /// <summary>
    /// The help of the analysis panes: HelpCommand shows the help text of the topic it is given
    /// (a pane's HelpDetail).
    /// </summary>
    public class HelpCommands
    {
        private readonly Action<string> _showHelp;

        public HelpCommands(Action<string> showHelp)
        {
            _showHelp = showHelp;
            HelpCommand = new RelayCommand(p => _showHelp(p as string), p => !string.IsNullOrEmpty(p as string));
        }

        public RelayCommand HelpCommand { get; }
    }
}
