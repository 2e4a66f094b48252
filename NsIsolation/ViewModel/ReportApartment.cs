/*
 * Represents one apartment in the report tree and builds its child items from the apartment's
 * rooms when it is constructed.
 */
using System.Diagnostics;
using MathNet.Numerics;
using Raven.Client.Documents.Commands;
using Telerik.Windows.Data;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.ViewModel.Report;
using MiriLia.NsUtility;
using MiriLia.NsUtility.Constants;
using MiriLia.NsUtility.Extensions;

namespace MiriLia.NsModules.NsIsolation.ViewModel;

public class ReportApartment : ViewModelBase, IReportIsolationComponent
{
    private IsolationMainVM _mainVM;
    public string Display { get; set; } = string.Empty;
    public string Partitions { get; set; } = string.Empty;

    /// <summary>
    /// Items are added in two passes: first every partition of every room, then every equipment
    /// item of every room, so all partitions come before all equipment. An exception in any child
    /// constructor is logged, and Items keeps whatever was added before it.
    /// </summary>
    public ReportApartment(Apartment a, NormativaBuilding normativa, StandardIndex rifNorm, IsolationMainVM mainVM)
    {
        BaseLogged.log.Debug("Begin");
        _mainVM = mainVM;
        Unit = a;
        Display = Unit.Display;
        Partitions = Unit.DisplayPartitions;
        try
        {
            foreach (Room room in a.Rooms)
            {
                foreach (BuildingPartition bp in room.Partitions)
                {
                    Items.Add(new ReportPartition(bp, a, normativa));
                }
            }

            foreach (Room room in a.Rooms)
            {
                foreach (BuildingEquipment machinery in room.Impianti)
                {
                    Items.Add(new ReportEquipment(machinery, a, normativa, mainVM));
                }
            }

            // Resolves the apartment's building class from the standard's territorial classes by
            // id when only the id is set. The children built above read ClasseEdificioId, not this
            // object.
            if (a.ClasseEdificio == null && !string.IsNullOrEmpty(a.ClasseEdificioId) && rifNorm != null)
            {
                a.ClasseEdificio = rifNorm.TerritorialClasses.FirstOrDefault( c => c.Id == a.ClasseEdificioId);
            }
        }
        catch (Exception e)
        {
            BaseLogged.log.Error(e);
        }

        BaseLogged.log.Debug("End");
    }

    public string Id => Unit.Id;
    public Apartment Unit { get; set; }
    public RadObservableCollection<IReportIsolationComponent> Items { get; set; } = new RadObservableCollection<IReportIsolationComponent>();
    /// <summary>
    /// An apartment is its own Parent, and its null BuildingReport keeps it from being opened as a
    /// single report.
    /// </summary>
    public Apartment Parent => Unit;
    public IBuildingReport BuildingReport => null;
}
