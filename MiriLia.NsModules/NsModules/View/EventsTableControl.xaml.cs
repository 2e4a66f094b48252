/*
 * Code-behind for the events table view. It holds two grids: the event intervals grid and an
 * LAeq,TR grid. The LAeq,TR grid's columns are built in code from the view model's LaeqTRs,
 * grouped by day and then by the time bands of the standard in use, with aggregates in the
 * footers. When the DataContext is set, the columns are built at once and rebuilt each time
 * LaeqTRs changes. Exporting a grid produces Excel bytes and also adds that table to the view
 * model's report. Mouse handlers select the right-clicked interval row and block selection of
 * title entries in the parameter list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.View;

/// <summary>
/// Logica di interazione per EventsTableControl.xaml
/// </summary>
public partial class EventsTableControl {
    #region Fields and Properties
    /// <summary>
    /// Header group that holds the fixed columns: source, parameter, repetitions and Leq.
    /// </summary>
    private const string GROUPNAME = "GroupSource";

    public static readonly DependencyProperty IsNotReportViewProperty =
        DependencyProperty.Register(nameof(IsNotReportView), typeof(bool), typeof(EventsTableControl), new PropertyMetadata(true));

    private BaseLogged log = new BaseLogged();

    /// <summary>
    /// Null when DataContext is not a TabellaEventiVM, and InitTableLaeqTR and GetExcelGrid use it
    /// without checking.
    /// </summary>
    public TabellaEventiVM ViewModel => DataContext as TabellaEventiVM;

    public bool IsNotReportView {
        get => (bool)GetValue(IsNotReportViewProperty);
        set => SetValue(IsNotReportViewProperty, value);
    }
    #endregion

    #region Constructor
    public EventsTableControl() {
        InitializeComponent();
    }
    #endregion

    #region Methods
    /// <summary>
    /// The item is made current first, and the scroll then happens asynchronously with an empty
    /// callback.
    /// </summary>
    internal void ScrollToSelectedItem(IntervalloSorgente obj) {
        _intervalliGrid.CurrentItem = obj;
        _intervalliGrid.ScrollIntoViewAsync(obj, x => { });
    }

    /// <summary>
    /// Rebuilds every column from scratch, but a null or empty list leaves the existing columns
    /// unchanged. The wait cursor is turned off in finally, even after a logged error.
    /// </summary>
    internal void InitTableLaeqTR(ObservableCollection<NsLaeqTR> laeqTRs) {
        ViewModel.WaitCursor(true);
        try {
            if (laeqTRs?.Count > 0) {
                _gridLaeqTR.ColumnGroups.Clear();
                _gridLaeqTR.Columns.Clear();

                IEnumerable<NsSorgente> sorgenti = laeqTRs.Select(l => l.Sorgente);
                if (sorgenti != null && sorgenti.Any()) {
                    // Day ticks from all sources are merged in first-seen order, so {A,B} and
                    // {B,C} give A,B,C. Two entries with the same Sorgente make ToDictionary
                    // throw; the error is logged and the grid keeps only the columns added so far.
                    IEnumerable<long> dates = laeqTRs
                        .ToDictionary(k => k.Sorgente, v => v.LaeqTRPerSorgente.Date.Select(d => d.Key))
                        .Values
                        .SelectMany(x => x)
                        .ToList()
                        .Distinct();

                    // This makes a two-level header: the day root, with the fixed-column group
                    // nested beneath it.
                    var rootGroup = new GridViewColumnGroup {
                        Name = "GroupSource1",
                        Header = Utility.LoadString("GiornoGroupHeader")
                    };
                    var sourceGroup = new GridViewColumnGroup {
                        Name = GROUPNAME,
                        Header = Utility.LoadString("FasciaOrariaGroupHeader")
                    };
                    rootGroup.ChildGroups.Add(sourceGroup);
                    _gridLaeqTR.ColumnGroups.Add(rootGroup);

                    // The first column's footer holds the label for the aggregate row.
                    GridViewDataColumn column = CreateColumn(Utility.LoadString("SorgenteColumnHeader"), GROUPNAME, "Sorgente.Name");
                    _gridLaeqTR.Columns.Add(column);
                    column.Footer = Utility.LoadString("AggregatiHeader");

                    column = CreateColumn(Utility.LoadString("ParameterColumnHeader"), GROUPNAME, "Misura.Name");
                    _gridLaeqTR.Columns.Add(column);

                    // These fixed-column aggregates get -1 and an empty band name instead of a day
                    // and a band.
                    column = CreateColumn(Utility.LoadString("RipetizioniSorgente"), GROUPNAME, "Sorgente.Sorgente.Ripetizioni",
                        aggregate: new AggregateOccorenzeEventsFunction(-1L, ""));
                    _gridLaeqTR.Columns.Add(column);

                    // The path uses the first entry's Misura Id for every row, so Id 3 binds
                    // Sorgente.Sorgente.Livelli[3][Leq][0].
                    column = CreateColumn(Utility.LoadString("LeqColumnHeader"), GROUPNAME,
                        "Sorgente.Sorgente.Livelli[" + laeqTRs[0].Misura.Id + "][Leq][0]", "N1",
                        aggregate: new AggregateLeqEventsFunction(-1L, ""), formatAggregate: "{0:F1}");
                    _gridLaeqTR.Columns.Add(column);

                    // Each distinct day gets a top-level group. Under it, each time band gets a
                    // repetitions column 70 wide and an LAeq column 60 wide.
                    foreach (long ticks in dates) {
                        var day = new DateTime(ticks);
                        // Group names only need to be unique: the day is formatted as dd_MM_yyyy,
                        // and child groups also append the band name.
                        var dayGroup = new GridViewColumnGroup {
                            Name = $"s.Name-{day:dd_MM_yyyy}",
                            Header = $"{day:dd/MM/yyyy}"
                        };
                        _gridLaeqTR.ColumnGroups.Add(dayGroup);

                        foreach (FasciaOraria fascia in Configurator.Instance.MainSettings2.NormativaInUso.FasceOrarie) {
                            var fasciaGroup = new GridViewColumnGroup {
                                Name = $"s.Name-{day:dd_MM_yyyy}-{fascia.Name}",
                                Header = $"{fascia}"
                            };
                            dayGroup.ChildGroups.Add(fasciaGroup);

                            // The binding indexes the per-source data by the day's ticks and then
                            // by the band name, matching the aggregate's arguments.
                            column = CreateColumn(Utility.LoadString("LaeqTRColumnOccorrenzeHeader"), fasciaGroup.Name,
                                $"LaeqTRPerSorgente.Date[{ticks}].FasciaOrariaName[{fascia.Name}].Ripetizioni", "", 70d,
                                new AggregateOccorenzeEventsFunction(ticks, fascia.Name));
                            _gridLaeqTR.Columns.Add(column);

                            // The header template is filled with the weighting of the first
                            // entry's measurement.
                            column = CreateColumn(string.Format(Utility.LoadString("LaeqTRColumnLaeqHeader"), laeqTRs[0].Misura.Metadata.ponderation),
                                fasciaGroup.Name,
                                $"LaeqTRPerSorgente.Date[{ticks}].FasciaOrariaName[{fascia.Name}].LaeqSEL", "N1", 60d,
                                new AggregateLeqEventsFunction(ticks, fascia.Name), "{0:F1}");
                            _gridLaeqTR.Columns.Add(column);
                        }
                    }
                }
            }
        } catch (Exception ex) {
            log.Log.Error(ex);
        } finally {
            ViewModel.WaitCursor(false);
        }
    }

    /// <summary>
    /// Both exports go through GetExcelGrid, so each call also adds that table to the report.
    /// </summary>
    internal byte[] GetExcelLaeqTr() {
        return GetExcelGrid(_gridLaeqTR, Utility.LoadString("ReportNameLAeqTR"));
    }

    internal byte[] GetExcelEventi() {
        return GetExcelGrid(_intervalliGrid, Utility.LoadString("ExcelNameLivelliEventi"));
    }

    /// <summary>
    /// Exports both grids together and returns an empty string if the export throws.
    /// </summary>
    public string SaveToExcel() {
        string result = string.Empty;
        try {
            result = Utility.ExportToXls(new List<RadGridView> { _gridLaeqTR, _intervalliGrid }, Window.GetWindow(this), null);
        } catch (Exception ex) {
            log.Log.Error(ex);
        }
        return result;
    }

    /// <summary>
    /// A width of -1 keeps the default width, and an empty format leaves DataFormatString unset.
    /// Missing or null values show as "0".
    /// </summary>
    private static GridViewDataColumn CreateColumn(string header, string groupName, string bindingPath, string format = "",
        double width = -1d, AggregateFunction aggregate = null, string formatAggregate = "") {
        var column = new GridViewDataColumn {
            Header = header,
            ColumnGroupName = groupName,
            HeaderTextAlignment = TextAlignment.Center,
            TextAlignment = TextAlignment.Center,
            FooterTextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.WrapWithOverflow,
            DataMemberBinding = new Binding(bindingPath) {
                Mode = BindingMode.OneWay,
                FallbackValue = "0",
                TargetNullValue = "0"
            }
        };

        if (width != -1d) {
            column.Width = new GridViewLength(width);
        }
        if (!string.IsNullOrEmpty(format)) {
            column.DataFormatString = format;
        }
        if (aggregate != null) {
            // The result format is set before the aggregate is attached to the column.
            aggregate.ResultFormatString = formatAggregate;
            column.AggregateFunctions.Add(aggregate);
        }
        return column;
    }

    /// <summary>
    /// Exports into memory first. Output with no bytes adds nothing to the report. A failure in the
    /// export returns an empty array, while a failure while adding to the report still returns the
    /// bytes.
    /// </summary>
    private byte[] GetExcelGrid(RadGridView grid, string name) {
        byte[] bytes = new byte[0];
        try {
            using (var stream = new MemoryStream()) {
                Utility.ExportToExcel(grid, stream, null, true);
                bytes = stream.ToArray();
            }
            if (bytes != null && bytes.Length != 0) {
                var parameter = new TabellaEventiParameter {
                    ExcelBytes = bytes,
                    Name = name,
                    Project = ViewModel.MainVM.CurrentProject
                };
                // Null when there is no active view.
                parameter.IntervalloMisura = ViewModel.MainVM.VistaAttiva?.IntervalloTempo;
                // The table goes into the report under its name.
                ViewModel.MainVM.TabReport.AggiungiAlReport(parameter.ExcelBytes, (s, t) => MiriLia.NsModules.Legacy.ReportTemplateSezioni.AggiungiLAeqTR(s, t, parameter.Name));
            }
        } catch (Exception ex) {
            log.Log.Error(ex);
        }
        return bytes;
    }

    private void _intervalliGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e) {
        var element = e.OriginalSource as FrameworkElement;
        // Only clicks that land on a TextBlock inside an IntervalloSorgente row select that row
        // and pass it to InitSorgenti.
        if (element is TextBlock) {
            GridViewRow row = element.ParentOfType<GridViewRow>();
            if (row?.Item is IntervalloSorgente intervallo) {
                row.IsSelected = true;
                ViewModel?.InitSorgenti(intervallo);
            }
        }
    }

    private void DefReportButton_Click(object sender, RoutedEventArgs e) {
        // Adds only the LAeq,TR table to the report; the returned bytes are discarded.
        GetExcelGrid(_gridLaeqTR, Utility.LoadString("ReportNameLAeqTR"));
    }

    private void ListParameter_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
        if (sender is RadListBox) {
            if (e.OriginalSource is FrameworkElement element && element.DataContext is NsMisuraView misura) {
                // Swallows the mouse-down on entries whose IsTitolo is true, so title entries
                // cannot be selected.
                e.Handled = misura.IsTitolo;
            }
        }
    }

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
        // Publishes the DataContext as an application resource under this key, even when it is
        // null.
        Application.Current.Resources["DATA_TableEventiVM"] = DataContext;
        // The LAeq,TR columns follow the levels the view model computes (on each measurement chosen).
        if (ViewModel != null) {
            InitTableLaeqTR(ViewModel.LaeqTRs);
            ViewModel.PropertyChanged += (s, a) => { if (a.PropertyName == nameof(TabellaEventiVM.LaeqTRs)) InitTableLaeqTR(ViewModel.LaeqTRs); };
        }
    }

    /// <summary>
    /// The exported result is discarded.
    /// </summary>
    private void ExportToExcel_Click(object sender, RoutedEventArgs e) => SaveToExcel();
    #endregion
}
