using System.ComponentModel;
using System.Runtime.CompilerServices;
using log4net;

namespace MiriLia.NsUtility;

/// <summary>
/// Base of the view models: raises PropertyChanged for the named property (the caller's name when
/// none is given) and gives each subclass its own logger.
/// </summary>
public class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected ILog Log => LogManager.GetLogger(GetType());

    /// <summary>The logger the view models' code writes to as log.</summary>
    protected static ILog log { get; } = LogManager.GetLogger(typeof(ViewModelBase));

    public void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
