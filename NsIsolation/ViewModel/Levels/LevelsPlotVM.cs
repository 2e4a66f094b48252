/*
 * Shows one spectral plot of the levels analysis, tied to a plot kind and a fixed band list. When
 * the main view model reports an active partition, the plot keeps the first analysis it sees,
 * subscribes once to that analysis's levels table and sets its header. On each table change, a
 * background task waits up to five seconds for SetSpectralValuesSet. It then passes the table's
 * aggregate spectra, the cursors and the bands to SetSpectralValues on the UI dispatcher. If the
 * event is not signalled within five seconds, that update is dropped.
 */
using System.Threading;
using System.Windows;
using Telerik.Windows.Data;
using MiriLia.NsUtility.tUtility;
using NsCursor = MiriLia.NsModules.Model.NsCursor;
using MiriLia.NsModules.NsIsolation.Model;
using ScottPlot;
using System.Drawing;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Levels;

public class LevelsPlotVM : SpectralVMBase
{
    private IsolationMainVM _mainVM;
    public Action<List<SpectreValue>, IEnumerable<NsCursor>, double[]> SetSpectralValues { get; set; }
    /// <summary>
    /// Starts unsignalled; being a manual-reset event, it stays signalled once Set, so later table
    /// changes call SetSpectralValues without waiting.
    /// </summary>
    public ManualResetEvent SetSpectralValuesSet { get; set; } = new(false);

    public LevelsPlotVM(IsolationMainVM mainVM, LevelsPlotEnum levelPlotType, IEnumerable<double> bands) : base(mainVM)
    {
        LevelPlotType = levelPlotType;
        _mainVM = mainVM;
        Bands = bands.ToList();
        mainVM.PartitionAttivaChanged += MainVM_PartitionAttivaChanged;
    }

    public LevelsPlotEnum LevelPlotType { get; set; }
    public AnalisiVM Analisi { get; set; }

    private string _header = string.Empty;
    public string Header
    {
        get => _header;
        set
        {
            _header = value;
            OnPropertyChanged();
        }
    }

    private RadObservableCollection<SpectreValue> _misureVisualizzate = new RadObservableCollection<SpectreValue>();
    public RadObservableCollection<SpectreValue> MisureVisualizzate
    {
        get => _misureVisualizzate;
        set
        {
            _misureVisualizzate = value;
            OnPropertyChanged(nameof(MisureVisualizzate));
        }
    }
    /// <summary>
    /// Tick positions and labels come from the base helper sized by control width; controlHeight is
    /// passed by reference, so the helper may change it.
    /// </summary>
    public override (double[] positions, string[] labels) GetSampleTicksX(Plot plotCtl, Font font, double controlHeight = -1)
    {
        return TickLabelsAndPositionByControlWidth(plotCtl, font, ref controlHeight);
    }
    private void SetHeader()
    {
        // The header is written only once, so a non-empty header is kept even if the active
        // partition changes later.
        if (_mainVM?.PartitionAttiva is not null && string.IsNullOrEmpty(Header))
        {
            Header = GetHeader(_mainVM.PartitionAttiva.Partition, LevelPlotType);
        }
    }
    
    /// <summary>
    /// Ricevente appends the partition's R1 and Sorgente appends R2. Insieme and Fondo use the
    /// plain header, and any other kind gives an empty string. partition is only dereferenced for
    /// Ricevente and Sorgente.
    /// </summary>
    public static string GetHeader(BuildingPartition partition, LevelsPlotEnum levelPlotType)
    {
        var response = string.Empty;
        switch (levelPlotType)
        {
            case LevelsPlotEnum.Insieme:
                response = ResourceDictionaries.Utility.LoadString("PlotVisioneDInsiemeHeader");
                break;
            case LevelsPlotEnum.Ricevente:
                response = $"{ResourceDictionaries.Utility.LoadString("PlotRiceventeHeader")} - {partition.R1}";
                break;
            case LevelsPlotEnum.Sorgente:
                response = $"{ResourceDictionaries.Utility.LoadString("PlotSorgenteHeader")} - {partition.R2}";
                break;
            case LevelsPlotEnum.Fondo:
                response = ResourceDictionaries.Utility.LoadString("PlotFondoHeader");
                break;
            default:
                break;
        }
        return response;
    }
    private void Table_TableChanged(object sender)
    {
        if (sender is LevelsTableVM tableVM)
        {
            // The wait runs off the UI thread, and WaitOne(5000) returns false on timeout, which
            // skips the draw.
            Task.Run(() =>
            {
                return SetSpectralValuesSet.WaitOne(5000);
            }).ContinueWith(t =>
            {
                if (t.Result)
                {
                    // SetSpectralValues is run on the dispatcher. The aggregate values are copied
                    // to a list at that moment, not when the event was raised.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SetSpectralValues?.Invoke(tableVM.TableAggregate.Values.ToList(), _mainVM.TabCursori.Cursori, Bands.ToArray());
                    });
                }
            });
        }
    }
    bool _isTableChangedHandlerAdded = false;
    private void MainVM_PartitionAttivaChanged(AnalisiVM vm)
    {
        // Only the first non-null analysis is taken; because Analisi stays set, later partition
        // changes neither resubscribe nor reset the header.
        if (vm is not null && Analisi is null)
        {
            Analisi = vm;
            if (!_isTableChangedHandlerAdded)
            {
                // Removing before adding ensures the handler is attached to this table at most
                // once.
                vm.Levels.Table.TableChanged -= Table_TableChanged;
                vm.Levels.Table.TableChanged += Table_TableChanged;
                // Evita che venga assegnato più volte il gestore dell'evento
                _isTableChangedHandlerAdded = true;
            }
            SetHeader();
        }
    }

}
