/*
 * Leaf of the report tree for one index of an apartment, with a HasValue flag that raises change
 * notifications.
 */
using Telerik.Windows.Data;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;
using MiriLia.NsUtility.Extensions;

namespace MiriLia.NsModules.NsIsolation.ViewModel;

public class ReportIndex : ViewModelBase, IReportIsolationComponent
{
    private bool _hasValue;

    public ReportIndex(IndexEnum index, Apartment parent, bool hasValue)
    {
        Index = index;
        HasValue = hasValue;
        // The element's label is the enum member's description, and its third argument is left
        // empty.
        IndexElement = new IndexElement(index, Index.ToDescription(),"");
        Parent = parent;
    }
    public string Display { get; set; } = string.Empty;
    public RadObservableCollection<IReportIsolationComponent> Items { get; set; } = new RadObservableCollection<IReportIsolationComponent>();

    /// <summary>
    /// Id is the enum member's name, so IndexEnum.DnT50_3150 gives "DnT50_3150".
    /// </summary>
    public String Id => Index.ToString();
    public IndexEnum Index { get; set; }
    public IndexElement IndexElement { get; set; }
    public Apartment Parent { get; set; }
    public IBuildingReport? BuildingReport => null;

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
