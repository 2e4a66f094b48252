/*
 * Builds and holds the tree of report items for the isolation module. InitReports fills
 * ReportUnits with one ReportApartment per apartment, and each apartment holds its partition and
 * equipment items. Commands let the view open a single report for a partition or equipment item
 * through MainVM, and edit the first project report's configuration through the OpenReportSettings
 * delegate. RefreshIndexes and UpdateIndex recompute equipment values in place after data changes,
 * so InitReports must have filled ReportUnits first or they find nothing.
 */
using System.Windows;
using Telerik.Windows.Data;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Report;
using MiriLia.NsUtility;
using MiriLia.NsUtility.Extensions;

namespace MiriLia.NsModules.NsIsolation.ViewModel;

public class IsolationReportVM : MainVMPartBase
{
    private RelayCommand? _openReportViewCommand;
    private RelayCommand? _reportSettingsCommand;

    /// <summary>
    /// Set by OpenReportViewCommand_Execute from a partition or equipment argument, and also
    /// writable through SelectedItem.
    /// </summary>
    private IReportIsolationComponent? _selectedItem;

    private RadObservableCollection<IReportIsolationComponent> _reportUnits = [];

    public IsolationReportVM(IsolationMainVM mainVM) : base(mainVM)
    {
    }

    /// <summary>
    /// Set to true on every OpenReportViewCommand run, whether or not a view opens; nothing in this
    /// class resets it.
    /// </summary>
    public bool OnApriReport { get; set; }

    public RadObservableCollection<IReportIsolationComponent> ReportUnits
    {
        get => _reportUnits;
        set
        {
            _reportUnits = value;
            OnPropertyChanged();
        }
    }

    public IReportIsolationComponent? SelectedItem
    {
        get => _selectedItem;
        set
        {
            _selectedItem = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Only the project's first report is used, here and in ReportSettingsCommand_Execute.
    /// </summary>
    public NsReport? CurrentReport => MainVM.CurrentProject?.Reports?.FirstOrDefault();


    /// <summary>
    /// Rebuilds ReportUnits from scratch. The normative is looked up by the project building's
    /// measure-normative name, and the reference standard only when its name is non-empty. Both
    /// must be found and the passed building must have at least one apartment, otherwise the list
    /// stays empty. The apartments come from the building argument, while the lookups use
    /// MainVM.CurrentProject.Building.
    /// </summary>
    public void InitReports(Building building)
    {
        ReportUnits.Clear();
        NormativaBuilding? normativa = Configurator.Instance.GetNormativaBuilding(MainVM.CurrentProject?.Building?.NormativaMisuraName);
        StandardIndex? rifNorm = null;
        if (!string.IsNullOrEmpty(MainVM.CurrentProject?.Building?.RiferimentoNormativoName))
        {
            rifNorm = Configurator.Instance.GetRiferimentoNormativoInsulation(MainVM.CurrentProject.Building.RiferimentoNormativoName);
        }

        if(building.Apartments?.Count>0 && rifNorm != null && normativa != null)
        {
            // Limits are set from the reference standard and the returned object replaces the
            // looked-up one, so each ReportApartment receives the initialised normative.
            normativa = normativa.InitLimits(rifNorm);
            foreach (Apartment apartment in building.Apartments)
            {
                ReportUnits.Add(new ReportApartment(apartment, normativa, rifNorm, MainVM));
            }
        }
    }
    

    public RelayCommand OpenReportViewCommand
    {
        get
        {
            return _openReportViewCommand ??=
                new RelayCommand(OpenReportViewCommand_Execute, OpenReportViewCommand_CanExecute);
        }
    }

    private void OpenReportViewCommand_Execute(object? obj)
    {
        try
        {
            OnApriReport = true;
            // Only partition and equipment arguments change SelectedItem; any other argument
            // reuses the previous selection, which is null on first use and then opens nothing.
            if (obj is ReportPartition)
            {
                SelectedItem = obj as ReportPartition;
            }
            else if (obj is ReportEquipment)
            {
                SelectedItem = obj as ReportEquipment;
            }

            // Apartments and indexes expose a null BuildingReport, so this guard skips them.
            if (SelectedItem != null && SelectedItem.Parent != null && SelectedItem.BuildingReport != null)
            {
                IndexValues? index = null;
                // The index is passed on only when the command argument itself is an IndexValues.
                if (obj is IndexValues indexValues)
                {
                    index = indexValues;
                }

                MainVM.ApriReportView(SelectedItem.Parent, SelectedItem.BuildingReport, index);
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
        }
    }

    private bool OpenReportViewCommand_CanExecute(object? obj)
    {
        return true;
    }

    public RelayCommand ReportSettingsCommand
    {
        get
        {
            return _reportSettingsCommand ??=
                new RelayCommand(ReportSettingsCommand_Execute, ReportSettingsCommand_CanExecute);
        }
    }

    private void ReportSettingsCommand_Execute(object? obj)
    {
        MiriLia.NsModules.Db.Report? infoReport = MainVM.CurrentProject?.Reports?.FirstOrDefault()?.Internal;
        // A new default ReportConfig is offered when the report has none. With no delegate
        // assigned the invoke yields null, and a null return from the delegate likewise leaves the
        // stored config untouched.
        ReportConfig? reportConfig = OpenReportSettings?.Invoke(MainVM, infoReport?.Config ?? new ReportConfig());
        if (reportConfig != null && infoReport != null && infoReport != null && MainVM.CurrentProject!= null)
        {
            infoReport.Config = reportConfig;
            MainVM.CurrentProject.Status = ModifyStatus.Modified;
        }
    }

    private bool ReportSettingsCommand_CanExecute(object? obj)
    {
        return true;
    }

    public void CloseReport()
    {
        ReportUnits.Clear();
    }

    /// <summary>
    /// Walks only one level below each apartment and recomputes every equipment item with
    /// InitProspetto1; partitions are not touched.
    /// </summary>
    internal void RefreshIndexes()
    {
        foreach (IReportIsolationComponent unit in ReportUnits)
        {
            if (unit is ReportApartment apartment)
            {
                foreach (IReportIsolationComponent item in apartment.Items)
                {
                    if (item is ReportEquipment equipment)
                    {
                        equipment.InitProspetto1();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recomputes one equipment item. The apartment is matched by the Id of be.R1.Parent and the
    /// item by be.Id; if R1 has no parent, or either match fails, the call does nothing.
    /// </summary>
    public void UpdateIndex(BuildingEquipment be)
    {
        if (be.R1.Parent != null)
        {
            IReportIsolationComponent? au = ReportUnits.FirstOrDefault(u => u is ReportApartment a && a.Unit.Id == be.R1.Parent.Id, null);
            if (au != null)
            {
                if (au.Items.FirstOrDefault(i => i is ReportEquipment a && a.Equipment.Id == be.Id,
                        null) is ReportEquipment re)
                {
                    re.InitProspetto1();
                }
                
            }
        }
    }

    /// <summary>
    /// Assigned from outside to show the settings UI. It receives the main view model and the
    /// current config, and returns the config to store, or null to keep the old one.
    /// </summary>
    public Func<IsolationMainVM, ReportConfig, ReportConfig>? OpenReportSettings { get; set; }
}
