/*
 * Groups the time-history, spectral and table views for one piece of building equipment. The
 * constructor builds all three from the same analysis object, so they read one shared set of data.
 */
using MiriLia.NsModules.ResourceDictionaries.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.EquipmentLevels;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverb;

namespace MiriLia.NsModules.NsIsolation.ViewModel.EquipmentLevels;

public class EquipmentLevelsAnalisiVM: MainVMPartBase
{
    public BuildingEquipment ImpiantoAttivo { get; set; }
    public EquipmentLevelsTimeHistoryVM TimeHistory { get; set; }
    public EquipmentLevelsSpectralVM Spectral { get; set; }
    public EquipmentLevelsTableVM Table { get; set; }

    AnalisiEquipmentVM _analisi;

    public EquipmentLevelsAnalisiVM(IsolationMainVM mainVM, BuildingEquipment impiantoAttivo, AnalisiEquipmentVM analisi) : base(mainVM)
    {
        ImpiantoAttivo = impiantoAttivo;
        _analisi = analisi;
        // The time-history and spectral views also get the main view model, while the table view
        // gets only the analysis.
        TimeHistory = new(_analisi, mainVM);
        Spectral = new(_analisi, mainVM);
        Table = new(_analisi);
    }
}
