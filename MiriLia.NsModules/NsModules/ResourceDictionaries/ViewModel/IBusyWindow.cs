namespace MiriLia.NsModules.ResourceDictionaries.ViewModel
{
    /// <summary>A dialog's view model that shows a busy indicator with a message while it works.</summary>
    public interface IBusyWindow
    {
        bool IsBusy { get; set; }
        string BusyMessage { get; set; }
    }
}
