using System.Windows.Input;

namespace MiriLia.NsModules;

/// <summary>
/// Command that runs an action, when the predicate (if any) allows it.
/// </summary>
public class RelayCommand : ICommand
{
    private readonly Action<object> _execute;
    private readonly Predicate<object> _canExecute;

    public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    /// <summary>Raised when what the commands' predicates read may have changed (the WPF library forwards CommandManager.RequerySuggested here).</summary>
    public static event EventHandler RequerySuggested;

    public static void InvalidateRequerySuggested() => RequerySuggested?.Invoke(null, EventArgs.Empty);

    public event EventHandler CanExecuteChanged { add => RequerySuggested += value; remove => RequerySuggested -= value; }

    public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

    public void Execute(object parameter) => _execute(parameter);
}
