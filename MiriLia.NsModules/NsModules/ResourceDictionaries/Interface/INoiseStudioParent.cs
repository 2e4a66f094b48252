using System.Collections.ObjectModel;

namespace MiriLia.NsModules.ResourceDictionaries.Interface
{
    /// <summary>
    /// A window that hosts the cloud download (NoiseStudioVM): it shows the busy state and
    /// receives the measurements to load.
    /// </summary>
    public interface INoiseStudioParent
    {
        bool IsBusy { get; set; }
        string BusyMessage { get; set; }
        ObservableCollection<Dl5> Dl5ToLoad { get; set; }
    }
}
