using System.Windows.Input;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// A step that can be undone: the command that undoes it and the parameter it takes
    /// (TabProjectRisultatiVM pushes one on MainWindowViewModel.UndoCommands each time it shows or hides a measurement).
    /// </summary>
    public class UndoCommand
    {
        private readonly ICommand _comando;
        private readonly object _parametro;

        public UndoCommand(ICommand comando, object parametro)
        {
            _comando = comando;
            _parametro = parametro;
        }

        /// <summary>Undoes the step.</summary>
        public void Undo()
        {
            if (_comando.CanExecute(_parametro))
                _comando.Execute(_parametro);
        }
    }
}
