using System.Linq;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;

public partial class ReverbTableVM
{
    /// <summary>
    /// The index of the building's lowest band among the bands of the active position's
    /// reverberation measurement with the given id (-1 when it lacks the band or is not there).
    /// </summary>
    public int GetFirstBandIndex(string id)
    {
        var m = MainVM.AnalisiAttiva?.PosizioneSorgente?.Misure[3].Misure?.FirstOrDefault(m => m.Id == id);
        return m?.bands.IndexOf(MainVM.CurrentProject?.Building?.LowFrequencyBand ?? 0) ?? -1;
    }
}
