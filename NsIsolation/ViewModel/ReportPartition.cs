/*
 * Wraps one building partition as a report item. The constructor selects the normative limits that
 * match the apartment's class and has the partition build its index list. The Show flags tell the
 * view which spectrum-adaptation columns to display.
 */
using Telerik.Windows.Data;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.ViewModel.Report;
using MiriLia.NsUtility;
using MiriLia.NsUtility.Extensions;

namespace MiriLia.NsModules.NsIsolation.ViewModel;

public class ReportPartition : ViewModelBase, IReportIsolationComponent
{
    private bool _hasValue;

    public ReportPartition(BuildingPartition bp, Apartment parent, NormativaBuilding? normativa)
    {
        Partition = bp;
        Parent = parent;
        Display = Partition.Display;
        // Flattens the limits of every index into (index key, limit) pairs and keeps the pairs
        // whose ClassId equals the apartment's ClasseEdificioId. With no normative the sequence is
        // null. The query is deferred and runs only when InitIndexList enumerates it.
        var limits = normativa?.Indexes.SelectMany(i => i.Limits, (index, limit) => (index.Key, limit)).Where(x => x.limit.ClassId == parent.ClasseEdificioId)
            .Select(x => (x.Key, x.limit));

        // Both maps keep the reference keys and take the Third member of each value.
        var resonanceFrequenciesAir= Configurator.Instance.AirborneReferences.ToDictionary(pair => pair.Key, pair => pair.Value.Third);
        var resonanceFrequenciesImpact = Configurator.Instance.ImpactReferences.ToDictionary(pair => pair.Key, pair => pair.Value.Third);
        Partition.InitIndexList(IsolationReportPreviewVM.INDEX_DESCRIPTION,
            resonanceFrequenciesAir, resonanceFrequenciesImpact,limits);
        
    }
    public string Id => Partition.Id;
    public string Display { get; set; } = string.Empty;
    public RadObservableCollection<IReportIsolationComponent> Items { get; set; } = new RadObservableCollection<IReportIsolationComponent>();

    public BuildingPartition Partition { get; set; }
    public IBuildingReport BuildingReport => Partition;
    public Apartment Parent { get; set; }

    /// <summary>
    /// Each flag rescans IndexesReview when it is read and raises no change event. A wider range
    /// also turns on the narrower columns: a DnT100_5000 index sets ShowC_50_3150, ShowC_50_5000
    /// and ShowC_100_5000, while DnT50_5000 sets only the first two. The Ctr flags follow the same
    /// pattern for the DnTr indexes.
    /// </summary>
    public bool ShowC_50_3150 => Partition.IndexesReview.Any(index =>
        index.IndexElement.Id is IndexEnum.DnT50_3150 || index.IndexElement.Id is IndexEnum.DnT50_5000 ||
        index.IndexElement.Id is IndexEnum.DnT100_5000);

    public bool ShowCtr_50_3150 => Partition.IndexesReview.Any(index =>
        index.IndexElement.Id is IndexEnum.DnTr50_3150 || index.IndexElement.Id is IndexEnum.DnTr50_5000 ||
        index.IndexElement.Id is IndexEnum.DnTr100_5000);

    public bool ShowC_50_5000 => Partition.IndexesReview.Any(index =>
        index.IndexElement.Id is IndexEnum.DnT50_5000 || index.IndexElement.Id is IndexEnum.DnT100_5000);

    public bool ShowCtr_50_5000 => Partition.IndexesReview.Any(index =>
        index.IndexElement.Id is IndexEnum.DnTr50_5000 || index.IndexElement.Id is IndexEnum.DnTr100_5000);

    public bool ShowC_100_5000 => Partition.IndexesReview.Any(index =>
        index.IndexElement.Id is IndexEnum.DnT100_5000);

    public bool ShowCtr_100_5000 => Partition.IndexesReview.Any(index =>
        index.IndexElement.Id is IndexEnum.DnTr100_5000);
    
    public bool HasValue
    {
        get => _hasValue;
        set
        {
            _hasValue = value;
            OnPropertyChanged();
        }
    }
}
