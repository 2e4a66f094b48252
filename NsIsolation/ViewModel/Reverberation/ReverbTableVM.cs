/*
 * Loads the reverberation recordings of a source position (slot 3 of its Misure) and measures
 * their decays. Each recording's decays are computed for every SettoriDecadimento sector and every
 * band, both on the recorded time history and on a backward-integrated copy. The results are
 * averaged into master rows, and two aggregate tables are kept: key 1 for the source view and key
 * 2 for the impulse view. InitTable drives the load: an optional cache restore, then
 * LoadAllMeasures, SetMaster and RefreshTable. Selection properties (Dinamica,
 * TableMasterActiveRow, DetailSelected, BandSelected) chain into each other and into the plots
 * reached through MainVM.AnalisiAttiva.Reverberation. FirstBandIndex converts an index into Bands
 * into a column of a recording's time history, so it must match the recording being read.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.NsIsolation.ViewModel.Noise;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls.TreeView;
using Telerik.Windows.Data;
using MiriLia.NsModules.Interfaces;
using static MiriLia.NsModules.NsIsolation.Model.NsInstrReverberationDefinition;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;

public partial class ReverbTableVM : BaseTableVM
{
    /// <summary>
    /// Invoked by SetReverberationTime(bool, bool) when refreshTable is true, and by
    /// SetReverberationTimeTemp, after the aggregate values have been published to the source
    /// position.
    /// </summary>
    public Action UpdateReverberationTimeAction { get; set; }

    /// <summary>
    /// InitDecayIntervals looks up the vertical cursors carrying these two ids in MainVM.TabCursori
    /// and removes them after a reload.
    /// </summary>
    public const int ID_CURSOR_LEFT = 100;
    public const int ID_CURSOR_RIGHT = 101;

    /// <summary>
    /// The calculation engine for decays, backward-integration limits and reverberation times. Its
    /// Scarto is kept equal to ScartoDecadimento, and GetCachedValues replaces the instance with a
    /// new one built from the restored value.
    /// </summary>
    private MiriLia.NsModules.Reverberation _rev;
    private bool _ricalcola;
    protected BuildingEquipment _buildingEquipment;
    /// <summary>
    /// The sorted union of the bands of every recording passed through LoadSingleMeasure.
    /// MergeBands replaces the whole array under _overAllBandsLock, because LoadAllTimeHistories
    /// loads recordings in parallel.
    /// </summary>
    private double[] _overAllBands = new double[0];
    private readonly object _overAllBandsLock = new object();
    private string _instanceId = Guid.NewGuid().ToString();

    /// <summary>
    /// LoadAllMeasures appends one backward-integration task for each active recording and waits
    /// for that task before it moves to the next recording.
    /// </summary>
    public List<Task> BackwardIntegrationTasks { get; private set; } = new();

    /// <summary>
    /// Maps each sector to the time histories of the recordings that gave at least one nonzero
    /// reverberation time for it. SetDecadimentiPerMisuraPerDinamica adds to this map and to the
    /// details map together, so their keys match.
    /// </summary>
    public Dictionary<SettoriDecadimento, List<TimeHistory>> Riverberi { get; set; } = new();

    /// <summary>
    /// SetRiverberiMedi fills this per sector. ChangeDetail only refreshes the plots when the
    /// current sector has an entry here.
    /// </summary>
    public Dictionary<SettoriDecadimento, TimeHistory> RiverberoMedio { get; set; } = new();

    /// <summary> Decadimenti solo per singola dinamica </summary>
    public Dictionary<SettoriDecadimento, List<Decadimento>> DecadimentiMediPerDinamica { get; set; } = new();

    /// <summary>
    /// Maps sector, then recording Label2, to one Decadimento per band, in the order of the bands
    /// used for that recording. Attachment decays are stored under Label2 followed by "_attach".
    /// </summary>
    public Dictionary<SettoriDecadimento, Dictionary<string, List<Decadimento>>> DecadimentiPerDinamicaPerMisura { get; set; } = new();

    public Dictionary<SettoriDecadimento, TimeHistory> Schroeder { get; set; } = new();
    /// <summary>
    /// Same shape as Riverberi, filled with the backward-integrated histories built in
    /// SetImpulseReverberation.
    /// </summary>
    public Dictionary<SettoriDecadimento, List<TimeHistory>> ImpulseRiverberi { get; set; } = new();

    public Dictionary<SettoriDecadimento, List<Decadimento>> DecadimentiPerSchroeder { get; set; } = new();

    /// <summary>
    /// Same shape as DecadimentiPerDinamicaPerMisura, filled from the backward-integrated
    /// histories. SetReverberationTime writes the impulse interval into it when showSchroeder is
    /// true.
    /// </summary>
    public Dictionary<SettoriDecadimento, Dictionary<string, List<Decadimento>>> DecadimentiImpulsePerDinamicaPerMisura { get; set; } = new();

    public Dictionary<double, List<Decadimento>> DecadimentiMaxPerBanda { get; set; } = new();

    /// <summary>
    /// Static, so it is shared by every instance of this class. It lets only one
    /// AggiornaPositionTMax update run at a time.
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Backing field of TableMaster. RefreshTable points it at either TableMasterCalcolatoImpulse
    /// or TableMasterCalcolatoSource, so the three can be the same collection object.
    /// </summary>
    private RadObservableCollection<DinamicaSpectreValue> _tableMaster = new RadObservableCollection<DinamicaSpectreValue>();
    /// <summary>
    /// Receives the same per-band averages as TableMasterCalcolatoSource when a load finishes. Both
    /// collections are snapshotted by the copy constructor and restored from the cache.
    /// </summary>
    public RadObservableCollection<DinamicaSpectreValue> TableMasterBaseSource { get; set; } = new RadObservableCollection<DinamicaSpectreValue>();

    public RadObservableCollection<DinamicaSpectreValue> TableMasterBaseImpulse { get; set; } = new RadObservableCollection<DinamicaSpectreValue>();

    public RadObservableCollection<DinamicaSpectreValue> TableMasterCalcolatoSource { get; set; } = new RadObservableCollection<DinamicaSpectreValue>();

    public RadObservableCollection<DinamicaSpectreValue> TableMasterCalcolatoImpulse { get; set; } = new RadObservableCollection<DinamicaSpectreValue>();

    /// <summary>
    /// The rows drawn by the decay plot. SetActiveRow rebuilds it in a fixed order: global
    /// aggregate first, then the selected detail, then the master average.
    /// </summary>
    public List<DinamicaSpectreValue> SpectreActiveRow { get; set; } = new List<DinamicaSpectreValue>();

    /// <summary>
    /// -1 means no band is selected. Other values index Bands, not the recording's columns; add
    /// FirstBandIndex to get the column.
    /// </summary>
    private int _bandSelected = -1;

    /// <summary>
    /// Maps measure document Id, then band frequency, to that band's quality results.
    /// SetQualityIndexes(OctaveMeasureDoc, double[]) replaces a whole recording's entry.
    /// SetQualityIndexes(Decadimento) replaces a single band.
    /// </summary>
    public Dictionary<string, Dictionary<double, List<ReverberationQualityIndexResult>>> QualityIndexes { get; set; } = new Dictionary<string, Dictionary<double, List<ReverberationQualityIndexResult>>>();

    /// <summary>
    /// The field initializer has already set ScartoDecadimento's backing field to 5, so _rev starts
    /// with that value.
    /// </summary>
    public ReverbTableVM(IsolationMainVM mainVM, BuildingPartition bp) : base(mainVM, bp)
    {
        // Starting with empty Bands makes the first LoadAllMeasures use each recording's own bands
        // inside the building's frequency range.
        Bands = new double[0];
        _rev = new MiriLia.NsModules.Reverberation(ScartoDecadimento);
    }

    /// <summary>
    /// Builds a snapshot for the cache. Time histories, decays and rows are rebuilt as new objects
    /// from the source's items, and every row is bound to the new instance through `this`. The
    /// Bands and _overAllBands arrays are assigned, so both instances hold the same arrays.
    /// </summary>
    public ReverbTableVM(ReverbTableVM src) : base(src.MainVM, src.Partition)
    {
        this.Bands = src.Bands;
        // _rev has to exist before ScartoDecadimento is assigned on the next line, because the
        // setter writes _rev.Scarto.
        _rev = new MiriLia.NsModules.Reverberation(src.ScartoDecadimento);
        ScartoDecadimento = src.ScartoDecadimento;
        Riverberi = new Dictionary<SettoriDecadimento, List<TimeHistory>>(src.Riverberi
                    .ToDictionary(
                        pair => pair.Key,
                        pair => pair.Value.Select(th => new TimeHistory(th)).ToList()
                    ));
        OnPropertyChanged(nameof(Riverberi));

        ImpulseRiverberi = new Dictionary<SettoriDecadimento, List<TimeHistory>>(src.ImpulseRiverberi
            .ToDictionary(
                pair => pair.Key,
                pair => pair.Value.Select(th => new TimeHistory(th)).ToList()
            ));
        OnPropertyChanged(nameof(ImpulseRiverberi));

        // Detail rows go in with plot type None. Aggregate entries are rebuilt with the
        // ReverberationGlobals plot type, whatever their type was in the source.
        this.TableBase = new RadObservableCollection<SpectreValue>(src.TableBase.Select(r => new SpectreValue(r, false, LevelsPlotEnum.None)));
        this.TableAggregate = new Dictionary<int, SpectreValue>(src.TableAggregate
            .ToDictionary(
                pair => pair.Key,
                pair => new SpectreValue(pair.Value, true, LevelsPlotEnum.ReverberationGlobals)
            ));
        TableAggregateTemp = new Dictionary<int, SpectreValue>(src.TableAggregateTemp
                    .ToDictionary(
                        pair => pair.Key,
                        pair => new SpectreValue(pair.Value, true, LevelsPlotEnum.ReverberationGlobals)
                    ));
        
        // The copy of TableMaster is a new collection, separate from the copied Calcolato
        // collections. On restore, GetCachedValues does not use it; RefreshTable picks one of the
        // Calcolato collections instead.
        this.TableMaster = new RadObservableCollection<DinamicaSpectreValue>(src.TableMaster.Select(r => new DinamicaSpectreValue(r, this, LevelsPlotEnum.ReverberationAverage)));
        this.TableMasterBaseSource = new RadObservableCollection<DinamicaSpectreValue>(src.TableMasterBaseSource.Select(r => new DinamicaSpectreValue(r, this, LevelsPlotEnum.ReverberationDetail)));
        this.TableMasterBaseImpulse = new RadObservableCollection<DinamicaSpectreValue>(src.TableMasterBaseImpulse.Select(r => new DinamicaSpectreValue(r, this, LevelsPlotEnum.ReverberationDetail)));
        this.TableMasterCalcolatoSource = new RadObservableCollection<DinamicaSpectreValue>(src.TableMasterCalcolatoSource.Select(r => new DinamicaSpectreValue(r, this, LevelsPlotEnum.ReverberationDetail)));
        this.TableMasterCalcolatoImpulse = new RadObservableCollection<DinamicaSpectreValue>(src.TableMasterCalcolatoImpulse.Select(r => new DinamicaSpectreValue(r, this, LevelsPlotEnum.ReverberationDetail)));
        this.FirstBandIndex = src.FirstBandIndex;
        // _overAllBands is never changed in place (MergeBands swaps in a new array), so the shared
        // array stays consistent for both instances.
        this._overAllBands = src._overAllBands;
        DecadimentiImpulsePerDinamicaPerMisura = new Dictionary<SettoriDecadimento, Dictionary<string, List<Decadimento>>>(src.DecadimentiImpulsePerDinamicaPerMisura
            .ToDictionary(
                pair => pair.Key,
                pair => pair.Value.ToDictionary(
                    innerPair => innerPair.Key,
                    innerPair => innerPair.Value.Select(d => new Decadimento(d)).ToList()
                )
            ));
        OnPropertyChanged(nameof(DecadimentiImpulsePerDinamicaPerMisura));

        DecadimentiPerDinamicaPerMisura = new Dictionary<SettoriDecadimento, Dictionary<string, List<Decadimento>>>(src.DecadimentiPerDinamicaPerMisura
            .ToDictionary(
                pair => pair.Key,
                pair => pair.Value.ToDictionary(
                    innerPair => innerPair.Key,
                    innerPair => innerPair.Value.Select(d => new Decadimento(d)).ToList()
                )
            ));

        OnPropertyChanged(nameof(DecadimentiPerDinamicaPerMisura));

        DecadimentiMediPerDinamica = new Dictionary<SettoriDecadimento, List<Decadimento>>(src.DecadimentiMediPerDinamica
            .ToDictionary(
                pair => pair.Key,
                pair => pair.Value.Select(d => new Decadimento(d)).ToList()
            ));

        OnPropertyChanged(nameof(DecadimentiMediPerDinamica));

        // The copied active row keeps the source row's plot type rather than the
        // ReverberationAverage type used for the copied TableMaster rows.
        if (src.TableMasterActiveRow != null)
        {
            this.TableMasterActiveRow = new DinamicaSpectreValue(src.TableMasterActiveRow, this, src.TableMasterActiveRow.PlotType);
        }
        // Stores the source's position of the selected detail inside its active row.
        // GetCachedValues uses it to index Details of the restored row.
        DetailSelectedInCache = src.DetailSelectedIndex;
        BandSelected = src.BandSelected;
        // These go through the property setters. A Dinamica different from the default starts
        // ChangeDinamica on the copy. DinamicaConfermata writes to the shared source position and
        // refreshes row confirmation.
        Dinamica = src.Dinamica;
        DinamicaConfermata = src.DinamicaConfermata;
    }

    #region Properties

    /// <summary>
    /// The setter pushes the value into _rev.Scarto, so _rev must already be assigned when it is
    /// set.
    /// </summary>
    double _scartoDecadimento = 5;
    public double ScartoDecadimento 
    { 
        get => _scartoDecadimento;
        set
        {
            _scartoDecadimento = value;
            OnPropertyChanged(nameof(ScartoDecadimento));
            _rev.Scarto = value;
        }
    }

    public int DetailSelectedInCache { get; set; } = -1;

    /// <summary>
    /// The sector currently shown. A real change refreshes the time-plot header and runs
    /// ChangeDinamica. Assigning the same value does nothing.
    /// </summary>
    SettoriDecadimento _dinamica;
    public SettoriDecadimento Dinamica
    {
        get => _dinamica;
        set
        {
            if (_dinamica != value)
            {
                _dinamica = value;
                OnPropertyChanged(nameof(Dinamica));
                if (MainVM.AnalisiAttiva?.Reverberation.TimePlot != null)
                {
                    MainVM.AnalisiAttiva.Reverberation.TimePlot.OnPropertyChanged(nameof(MainVM.AnalisiAttiva.Reverberation.TimePlot.Header));
                }
                ChangeDinamica();
            }
        }
    }

    /// <summary>
    /// Stored on the active source position, not here. It reads as 0 when there is no position.
    /// Writes are dropped when there is no position, and otherwise re-mark the confirmed row.
    /// </summary>
    public SettoriDecadimento DinamicaConfermata
    {
        get => MainVM.AnalisiAttiva?.PosizioneSorgente?.DinamicaConfermata ?? 0;
        set
        {
            if (MainVM.AnalisiAttiva?.PosizioneSorgente != null)
            {
                MainVM.AnalisiAttiva.PosizioneSorgente.DinamicaConfermata = value;
                ConfermaDinamica();
            }
        }
    }

    /// <summary>
    /// Marks as confirmed exactly the master rows whose Dinamica equals the position's confirmed
    /// sector, and clears the flag on all the others.
    /// </summary>
    void ConfermaDinamica()
    {
        OnPropertyChanged(nameof(DinamicaConfermata));
        if (MainVM.AnalisiAttiva?.PosizioneSorgente != null)
        {
            foreach (DinamicaSpectreValue vm in TableMaster)
                vm.IsConfirmed = vm.Dinamica == MainVM.AnalisiAttiva.PosizioneSorgente.DinamicaConfermata;
        }
    }

    DinamicaSpectreValue _detailSelected;
    /// <summary>
    /// Selecting a detail makes its sector's master row active and refreshes the plots, the band
    /// offset, the time-history window and the quality indexes, in that order.
    /// </summary>
    public DinamicaSpectreValue DetailSelected
    {
        get => _detailSelected;
        set
        {
            // Null and inactive details are ignored, so this setter can only move the selection to
            // another active detail. It can never clear it.
            if (_detailSelected != value && value?.Value.Active == true)
            {
                _detailSelected = value;
                if (_detailSelected != null)
                {
                    _onDetailSelectedChanged = true;
                    // Setting the active row changes Dinamica, which can start ChangeDinamica. The
                    // explicit call below passes onDetailSelecting = true so that
                    // SetInitialDetailSelected does not replace the detail just chosen. A run
                    // already in progress makes it return at once.
                    TableMasterActiveRow = TableMaster.FirstOrDefault(r => r.Dinamica == _detailSelected.Dinamica);
                    OnPropertyChanged(nameof(DetailSelected));
                    if (MainVM.AnalisiAttiva?.Reverberation.TimePlot != null)
                    {
                        MainVM.AnalisiAttiva.Reverberation.TimePlot.OnPropertyChanged(nameof(MainVM.AnalisiAttiva.Reverberation.TimePlot.Header));
                    }
                    // SetDetailFirstBandIndex must run before LoadSingleMeasure and
                    // GetQualityIndexes, because the band offset depends on the newly selected
                    // recording.
                    ChangeDinamica(false, true);
                    SetDetailFirstBandIndex();
                    // MisuraSelected is resolved from the MisuraName of the detail assigned above.
                    // LoadSingleMeasure returns the cached history when one exists.
                    if (MisuraSelected is { } misura)
                        DetailSelectedChanged?.Invoke(LoadSingleMeasure(misura), misura.Label2);
                    if(MainVM?.AnalisiAttiva != null)
                    {
                        MainVM.AnalisiAttiva.Reverberation.QualityIndexes = new RadObservableCollection<NsReverberationQualityIndexResult>(GetQualityIndexes());
                    }
                    _onDetailSelectedChanged = false;
                }
            }
        }
    }

    /// <summary>
    /// Found by Id within the active row's details. It is -1 when there is no active row, no
    /// selection, or the selected detail belongs to another sector's row.
    /// </summary>
    public int DetailSelectedIndex
    {
        get
        {
            var detail = TableMasterActiveRow?.Details.FirstOrDefault(d => d.Id == DetailSelected?.Id);
            if (detail!= null)
            {
                return TableMasterActiveRow?.Details.IndexOf(detail) ?? -1;
            }
            return -1;
        }
    }

    /// <summary>
    /// Looks only in slot 3 of the position's Misure and matches a recording by Label2 against the
    /// selected detail's MisuraName.
    /// </summary>
    public OctaveMeasureDoc? MisuraSelected => MainVM.AnalisiAttiva?.PosizioneSorgente?.Misure?[3]?.Misure.FirstOrDefault(m => m.Label2 == DetailSelected?.MisuraName);

    /// <summary>
    /// Starts as the full third-octave list. Both constructors overwrite it, and only a sequence
    /// that differs raises a notification.
    /// </summary>
    double[] _bands = OctaveMeasureDoc.GetThirdBands();
    public double[] Bands
    {
        get => _bands;
        set
        {
            if (!_bands.SequenceEqual(value))
            {
                _bands = value;
                OnPropertyChanged(nameof(Bands));
            }
        }
    }

    /// <summary>
    /// Assigns the collection reference itself, so after RefreshTable, edits made through
    /// TableMaster change the chosen Calcolato collection.
    /// </summary>
    public RadObservableCollection<DinamicaSpectreValue> TableMaster
    {
        get => _tableMaster;
        set
        {
            _tableMaster = value;
            OnPropertyChanged(nameof(TableMaster));
        }
    }

    bool _onDetailSelectedChanged = false;
    bool _onTableMasterActiveRowChanging = false;
    DinamicaSpectreValue _tableMasterActiveRow;
    /// <summary>
    /// Null is ignored. The flag keeps a nested assignment from running while the Dinamica change
    /// below is still cascading through ChangeDinamica and selection code.
    /// </summary>
    public DinamicaSpectreValue TableMasterActiveRow
    {
        get => _tableMasterActiveRow;
        set
        {
            if (value != null)
            {
                // A nested assignment that arrives while the flag is raised is dropped, not
                // queued, so the first row set wins.
                if (!_onTableMasterActiveRowChanging)
                {
                    _onTableMasterActiveRowChanging = true;
                    _tableMasterActiveRow = value;
                    OnPropertyChanged(nameof(TableMasterActiveRow));
                    if (_tableMasterActiveRow != null)
                    {
                        Dinamica = _tableMasterActiveRow.Dinamica;
                    }
                    _onTableMasterActiveRowChanging = false;
                }
            }
        }
    }

    /// <summary>Set by the time-history table window: told when the band or the measurement selected changes.</summary>
    public Action BandSelectedChanged { get; set; }
    public Action<TimeHistory, string> DetailSelectedChanged { get; set; }

    /// <summary>
    /// Setting -1 stores the value without any notification. Any other new value refreshes both
    /// plot headers, selects the band in the decay plot, redraws the time plot, clears vertical
    /// cursors, updates the Tmax text and calls BandSelectedChanged.
    /// </summary>
    public int BandSelected
    {
        get { return _bandSelected; }
        set
        {
            if (_bandSelected != value)
            {
                _bandSelected = value;
                // InitDecayIntervals depends on this: it sets -1 to silence the cascade during a
                // reload, then restores the old value, which differs from -1 and so fires the
                // cascade once.
                if (_bandSelected != -1)
                {
                    OnPropertyChanged("BandSelected");
                    MainVM?.AnalisiAttiva?.Reverberation?.TimePlot?.OnPropertyChanged(nameof(MainVM.AnalisiAttiva.Reverberation.TimePlot.Header));
                    MainVM?.AnalisiAttiva?.Reverberation?.DecayPlot?.OnPropertyChanged(nameof(MainVM.AnalisiAttiva.Reverberation.DecayPlot.Header));
                    MainVM?.AnalisiAttiva?.Reverberation?.DecayPlot?.Plot?.SelectBand(BandSelected);
                    MainVM?.AnalisiAttiva?.Reverberation?.TimePlot.DinamicaChanged(false, false);
                    MainVM?.TabCursori.VerticalNsCursors.Clear();
                    SetTmaxValue();
                    BandSelectedChanged?.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// The column of the selected band within the recording's own band list. For example,
    /// BandSelected 2 with FirstBandIndex 5 gives 7.
    /// </summary>
    public int ViewBandSelected
    {
        get => BandSelected + FirstBandIndex;
    }

    AggregateMeaningEnum _aggregateMeaning;
    public AggregateMeaningEnum AggregateMeaning
    {
        get => _aggregateMeaning;
        set
        {
            _aggregateMeaning = value;
            OnPropertyChanged(nameof(AggregateMeaning));
            OnPropertyChanged(nameof(AggregateMeaningText));
        }
    }

    /// <summary>
    /// Follows the time plot's Schroeder toggle and is false with no active analysis. GetAggIndex
    /// turns it into aggregate key 2 or 1.
    /// </summary>
    public bool ShowImpulse
    {
        get => MainVM.AnalisiAttiva?.Reverberation.TimePlot.ShowSchroeder ?? false;
    }

    #endregion

    /// <summary>
    /// Any earlier snapshot for the same position is replaced. GetCachedValues later takes this
    /// snapshot and removes it from the cache.
    /// </summary>
    public void SaveTableInCache(SourcePosition posizioneSorgente)
    {
        if (MainVM != null && posizioneSorgente != null)
        {
            if (MainVM.CachedReverberationValues.ContainsKey(posizioneSorgente.Id)) MainVM.CachedReverberationValues.Remove(posizioneSorgente.Id);
            MainVM.CachedReverberationValues.Add(posizioneSorgente.Id, new ReverbTableVM(this));
        }
    }

    #region InitTable
    /// <summary>
    /// Clears every table, optionally restores a cached snapshot, and recomputes only when nothing
    /// was restored. Exceptions are logged and not rethrown, so a failed load leaves whatever was
    /// filled before the failure.
    /// </summary>
    internal void InitTable(SourcePosition posizioneSorgente, bool force = false, bool getFromCache = true)
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            Riverberi.Clear();
            RiverberoMedio.Clear();
            TableAggregate.Clear();
            TableAggregateTemp.Clear();
            Schroeder.Clear();
            
            TableMaster.Clear();
            TableMasterCalcolatoSource.Clear();
            TableMasterBaseSource.Clear();
            TableMasterCalcolatoImpulse.Clear();
            TableMasterBaseImpulse.Clear();
            
            DecadimentiMediPerDinamica.Clear();
            DecadimentiImpulsePerDinamicaPerMisura.Clear();
            Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> details = new Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>>();
            Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> impulseDetails = new Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>>();
            QualityIndexes.Clear();
            DetailSelected = null;
            _tableMasterActiveRow = null;
            // The restore has to come after the clears and before the TableMaster.Count test
            // below. A restored snapshot leaves TableMaster non-empty, which skips the
            // recomputation.
            if (getFromCache)
                GetCachedValues(posizioneSorgente);
            bool loaded = false;
            if (posizioneSorgente != null)
            {
                // Loading needs exactly four measure slots with recordings in slot 3, and an empty
                // TableMaster.
                if (posizioneSorgente.Misure?.Length == 4 && posizioneSorgente != null &&
                    posizioneSorgente?.Misure[3]?.Misure?.Count > 0 &&
                    TableMaster.Count == 0
                )
                {
                    LoadAllMeasures(posizioneSorgente, details, impulseDetails, force);
                    // LoadAllMeasures has merged every recording's bands into _overAllBands, and
                    // Bands is narrowed here to the building range. For example, a union of 50 to
                    // 5000 with limits 100 and 3150 keeps 100 to 3150 inclusive.
                    Bands = _overAllBands.Where(b => (MainVM.CurrentProject?.Building?.LowFrequencyBand ?? 0) <= b &&
                            b <= (MainVM.CurrentProject?.Building?.HighFrequencyBand ?? double.MaxValue)).ToArray();
                    // Equipment tables override the building range with their own FirstBand and
                    // LastBand.
                    if (this is EquipmentReverbTableVM vm)
                    {
                        Bands = _overAllBands.Where(b => vm.FirstBand <= b &&
                            b <= vm.LastBand).ToArray();
                    }
                    // If no band survives the filter, Bands[0] throws and the catch below logs it
                    // before SetMaster runs.
                    FirstBandIndex = Array.IndexOf(_overAllBands, Bands[0]);

                    SetMaster(posizioneSorgente, details, impulseDetails);
                    ConfermaDinamica();
                    loaded = true;
                }
            }
            // A table restored from the cache only needs its Tmax text rebuilt.
            if (!loaded && TableMaster.Any())
            {
                SetTmaxValue();
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
        }
        BaseLogged.log.Debug("End");
    }

    /// <summary>
    /// Chooses which calculated collection is shown, picks the active row, recomputes partition
    /// indexes and refreshes the unit review of R1's parent.
    /// </summary>
    public void RefreshTable(SourcePosition posizioneSorgente, bool? showSchroeder = null)
    {
        if (posizioneSorgente != null)
        {
            // The impulse rows are shown only when the position's decay type is
            // SchroederReferenced or Mixed and showSchroeder is true. A null showSchroeder counts
            // as false.
            TableMaster = (posizioneSorgente.DecayType == MiriLia.NsModules.Db.DecayType.SchroederReferenced || posizioneSorgente.DecayType == MiriLia.NsModules.Db.DecayType.Mixed) && showSchroeder.GetValueOrDefault()
                ? TableMasterCalcolatoImpulse
                : TableMasterCalcolatoSource;
            // A Dinamica of 0 (the enum default, never chosen) falls back to the row for
            // SettoriDecadimento.Dinamica.
            TableMasterActiveRow = Dinamica == 0
                ? TableMaster.FirstOrDefault(m => m.Dinamica == SettoriDecadimento.Dinamica)
                : TableMaster.FirstOrDefault(m => m.Dinamica == Dinamica);
            MainVM?.PartitionAttiva?.Indexes.InizializzaIndici();
            if (posizioneSorgente.Partition?.R1.Parent != null)
            {
                var unitReview = MainVM?.UnitReviews.GetValueOrDefault(posizioneSorgente.Partition.R1.Parent.Id);
                unitReview?.RefreshTable(posizioneSorgente.Partition);
            }
            // After the switch, the selected detail may not belong to the new active row. In that
            // case the first active detail of that row is selected.
            if (DetailSelectedIndex == -1)
            {
                SetInitialDetailSelected(false);
            }
        }
    }

    protected bool _onChangeDinamica = false;
    /// <summary>
    /// Refreshes everything that depends on the current sector. Because the plots may not exist
    /// yet, a pool task polls every 10 ms until both are created, and only then does the work on
    /// the UI thread.
    /// </summary>
    public virtual void ChangeDinamica(bool refreshBandSelected = false, bool onDetailSelecting = false)
    {
        if (_onChangeDinamica)
        {
            return;
        }
        // Returns the previous cursor state, or null. Only a non-null result is restored once the
        // polling ends.
        bool? ret = MainVM.ComandiGrafici.WaitCursor(true);
        _onChangeDinamica = true;
        // The polling loop has no timeout. The continuation runs only once both plots are
        // non-null.
        Task.Run(() =>
        {
            try
            {
                while (MainVM.AnalisiAttiva?.Reverberation.TimePlot == null || MainVM.AnalisiAttiva?.Reverberation.DecayPlot == null)
                {
                    Thread.Sleep(10);
                }
            }
            finally
            {
                if (ret != null)
                {
                    Application.Current.Dispatcher.Invoke(() => MainVM.ComandiGrafici.WaitCursor(ret));
                }
            }
        })
        .ContinueWith((t) =>
        {
            // Checked again because the analysis can change between the end of the polling and the
            // continuation.
            if (MainVM.AnalisiAttiva?.Reverberation.TimePlot != null && MainVM.AnalisiAttiva?.Reverberation.DecayPlot != null)
            {
                // Dispatcher.Invoke blocks the pool thread until the UI-thread work is finished.
                Application.Current.Dispatcher.Invoke(
                () =>
                {
                    var cursorOld = MainVM.ComandiGrafici.WaitCursor(true);
                    try
                    {
                        // The detail is settled first, because the aggregate publishing, plot
                        // refresh, active rows and Tmax text that follow all read DetailSelected.
                        SetInitialDetailSelected(onDetailSelecting);
                        SetReverberationTime(ShowImpulse);
                        var tp = MainVM.AnalisiAttiva.Reverberation.TimePlot;
                        tp.DinamicaChanged(true, false);
                        MainVM.AnalisiAttiva.Reverberation.DecayPlot.OnPropertyChanged(nameof(MainVM.AnalisiAttiva.Reverberation.DecayPlot.Header));

                        var dp = MainVM.AnalisiAttiva.Reverberation.DecayPlot;
                        // _onChangeDinamica is lowered only in the finally block that follows, so
                        // further calls return early until this UI work completes.
                        SetActiveRow(dp.ShowRTGlobals, dp.ShowRTAverage, dp.ShowRTDetail);
                        SetTmaxValue();
                    }
                    finally
                    {
                        MainVM.ComandiGrafici.WaitCursor(cursorOld);
                        _onChangeDinamica = false;
                    }
                }
                );
            }
        });
    }
    /// <summary>
    /// Same wait-for-plots pattern as ChangeDinamica, but with no re-entry flag and no wait cursor,
    /// and it leaves the detail selection unchanged.
    /// </summary>
    public void ChangeDetail(bool refreshBandSelected = false)
    {
        Task.Run(() =>
        {
            while (MainVM.AnalisiAttiva?.Reverberation.TimePlot == null || MainVM.AnalisiAttiva?.Reverberation.DecayPlot == null)
            {
                Thread.Sleep(10);
            }
        })
        .ContinueWith((t) =>
        {
            if (MainVM.AnalisiAttiva?.Reverberation.TimePlot != null && MainVM.AnalisiAttiva?.Reverberation.DecayPlot != null)
            {
                // Acts only when a mean history exists for the current sector, meaning SetMaster
                // has processed that sector.
                if (RiverberoMedio.ContainsKey(_dinamica))
                {
                    Application.Current.Dispatcher.Invoke(
                       () =>
                        {
                            SetReverberationTime(ShowImpulse);
                            var tp = MainVM.AnalisiAttiva.Reverberation.TimePlot;
                            tp.DinamicaChanged(true, false);
                            MainVM.AnalisiAttiva.Reverberation.DecayPlot.OnPropertyChanged(nameof(MainVM.AnalisiAttiva.Reverberation.DecayPlot.Header));

                            var dp = MainVM.AnalisiAttiva.Reverberation.DecayPlot;
                            SetActiveRow(dp.ShowRTGlobals, dp.ShowRTAverage, dp.ShowRTDetail);
                        }
                    );
                }
            }
        });
    }
    /// <summary>
    /// Stores an edited decay interval for one band of the selected recording. It then writes the
    /// band's time into the aggregate and publishes it, and with aggiornaAggregate it marks the
    /// project modified.
    /// </summary>
    public void SetReverberationTime(IntervalloDateTime decayIntervallo, bool showSchroeder, bool aggiornaAggregate, double milliseconds = -1, int band = -1, bool refreshTable = false)
    {
        // The default band -1 means the selected band.
        if (band == -1) band = BandSelected;
        // With no time given, the active master row's value at that band is used. For example,
        // band 3 = 500 Hz with a row value of 820 writes 820 into TableAggregate[1].Values[500]
        // when not in impulse view.
        if (milliseconds < 0 && TableMasterActiveRow != null)
            milliseconds = TableMasterActiveRow.Value.Values[Bands[band]];
        if (milliseconds >= 0)
        {
            int aggIndex = GetAggIndex(showSchroeder);
            // Stops silently when the aggregate for the view is missing or the band is outside it.
            if (0 <= milliseconds && TableAggregate.ContainsKey(aggIndex) && 0 <= band && band < TableAggregate[aggIndex].Values.Count)
            {
                string misuraName = DetailSelected?.MisuraName ?? string.Empty;
                // The source-side update needs the current sector, the selected recording and a
                // decay for this band that already has a sector for Dinamica. The plot's current
                // decay line is also kept for this band frequency.
                if (!showSchroeder &&
                    DecadimentiPerDinamicaPerMisura.ContainsKey(Dinamica) &&
                    !string.IsNullOrEmpty(misuraName) && DecadimentiPerDinamicaPerMisura[Dinamica].ContainsKey(misuraName) &&
                    band < DecadimentiPerDinamicaPerMisura[Dinamica][misuraName].Count &&
                    DecadimentiPerDinamicaPerMisura[Dinamica][misuraName][band].Valori.Settori.ContainsKey(Dinamica)
                    )
                {
                    DecadimentiPerDinamicaPerMisura[Dinamica][misuraName][band].Valori.Settori[Dinamica] = decayIntervallo;
                    DecadimentiPerDinamicaPerMisura[Dinamica][misuraName][band].Intervallo = decayIntervallo;
                    // Only the source path keeps the decay line; the impulse branch below stores
                    // the interval alone.
                    DecadimentiPerDinamicaPerMisura[Dinamica][misuraName][band].DecayLine[Bands[band]] = MainVM.AnalisiAttiva?.Reverberation?.TimePlot?.Plot?.DecayLine;
                }
                else if (showSchroeder &&
                         DecadimentiImpulsePerDinamicaPerMisura.ContainsKey(Dinamica) &&
                         0 <= DetailSelectedIndex && DetailSelectedIndex < DecadimentiImpulsePerDinamicaPerMisura[Dinamica].Count &&
                         DecadimentiImpulsePerDinamicaPerMisura[Dinamica].ContainsKey(misuraName) &&
                         band < DecadimentiImpulsePerDinamicaPerMisura[Dinamica][misuraName].Count &&
                         DecadimentiImpulsePerDinamicaPerMisura[Dinamica][misuraName][band].Valori.Settori.ContainsKey(Dinamica))
                {
                    DecadimentiImpulsePerDinamicaPerMisura[Dinamica][misuraName][band].Valori.Settori[Dinamica] = decayIntervallo;
                    DecadimentiImpulsePerDinamicaPerMisura[Dinamica][misuraName][band].Intervallo = decayIntervallo;
                }
                // The aggregate is keyed by band frequency, not index, so a band missing from it
                // is skipped.
                var newValue = Bands[band];
                if (TableAggregate[aggIndex].Values.ContainsKey(newValue))
                    TableAggregate[aggIndex].Values[newValue] = milliseconds;
                // Publishes the aggregate to the source position and runs
                // UpdateReverberationTimeAction when refreshTable is true.
                SetReverberationTime(showSchroeder, refreshTable);
                if (aggiornaAggregate)
                {
                    if (MainVM?.CurrentProject?.Project != null)
                    {
                        MainVM.CurrentProject.Project.Status = ModifyStatus.Modified;
                    }
                    MainVM?.PartitionAttiva?.Indexes.InizializzaIndici();
                }
            }
        }

    }

    /// <summary>
    /// Copies the confirmed sector's per-band values into the aggregate of the current view. Bands
    /// the aggregate lacks are skipped. A missing aggregate key for the view throws.
    /// </summary>
    public virtual void AggiornaAggregate()
    {
        int aggIndex = GetAggIndex(ShowImpulse);
        // When no row matches the confirmed sector, the aggregate and AggregateMeaning are left as
        // they are, and the grid is still reset.
        DinamicaSpectreValue confirmedRow = TableMaster.FirstOrDefault(m => m.Dinamica == DinamicaConfermata);
        if (confirmedRow != null)
        {
            for (int i = 0; i < confirmedRow.Value.Bands.Length; i++)
            {
                // The aggregate uses band frequencies as keys, so the match is by frequency rather
                // than by position.
                if (TableAggregate[aggIndex].Values.ContainsKey(confirmedRow.Value.Bands[i]))
                {
                    TableAggregate[aggIndex].Values[confirmedRow.Value.Bands[i]] = confirmedRow.Value.Values[confirmedRow.Value.Bands[i]];
                }
            }
            AggregateMeaning = AggregateMeaningEnum.SelectedDyanmic;
        }
        TableMaster.Reset();
    }
    /// <summary>
    /// Refreshes the views after a temporary edit. The time itself is only checked against the
    /// temporary aggregate for the selected band, not stored.
    /// </summary>
    public void SetReverberationTimeTemp(double milliseconds, bool refreshTable)
    {
        if (MainVM?.AnalisiAttiva != null)
        {
            int aggIndex = GetAggIndex(ShowImpulse);
            // Nothing happens unless the temporary aggregate for the view exists, the time is zero
            // or more, and BandSelected is inside it.
            if (TableAggregateTemp.ContainsKey(aggIndex) && milliseconds >= 0 && 0 <= BandSelected && BandSelected < TableAggregateTemp[aggIndex].Values.Count)
            {
                if (refreshTable)
                {
                    TableMaster.Reset();
                    UpdateReverberationTimeAction?.Invoke();
                    SetActiveRow();
                    AggiornaPositionTMax();
                }
            }
        }
    }

    /// <summary>
    /// 1 is the source view and 2 the impulse view. SetDecadimentiPerMisuraPerDinamica receives the
    /// same numbers to pick saved source or impulse Tmax data.
    /// </summary>
    public static int GetAggIndex(bool showSchroeder)
    {
        return showSchroeder ? 2 : 1;
    }
    /// <summary>
    /// Publishes the aggregate's values for the chosen view as the source position's
    /// ReverberationTime.
    /// </summary>
    public virtual void SetReverberationTime(bool showSchroeder, bool refreshTable = false)
    {
        var aggIndex = GetAggIndex(showSchroeder);
        if (this.MainVM?.AnalisiAttiva?.PosizioneSorgente != null && TableAggregate.ContainsKey(aggIndex))
        {
            this.MainVM.AnalisiAttiva.PosizioneSorgente.ReverberationTime = TableAggregate[aggIndex].Values;
            if (refreshTable) UpdateReverberationTimeAction?.Invoke();
        }
    }

    /// <summary>
    /// Rebuilds SpectreActiveRow from the three plot toggles, redraws the decay plot, then aligns
    /// the building tree on the active row's details at level 3.
    /// </summary>
    internal void SetActiveRow(bool showRTGlobals, bool showRTAverage, bool showRTDetail)
    {
        int aggIndex = GetAggIndex(ShowImpulse);
        SpectreActiveRow.Clear();
        if (showRTGlobals)
        {
            // The global row is a fresh wrapper around the aggregate, named "RTGlobals" with
            // sector 0.
            if (TableAggregate?.ContainsKey(aggIndex) ?? false)
                SpectreActiveRow.Add(new DinamicaSpectreValue("RTGlobals", 0, TableAggregate[aggIndex], this, this.MainVM.AnalisiAttiva?.PosizioneSorgente?.DecayType ?? DecayType.Unknown, null, LevelsPlotEnum.ReverberationGlobals));
        }
        if (showRTDetail && DetailSelected != null)
        {
            // The detail is re-wrapped with plot type None around the same Value, so the decay
            // plot gets its own row object.
            SpectreActiveRow.Add(new DinamicaSpectreValue(DetailSelected.MisuraName, DetailSelected.Dinamica, DetailSelected.Value, this, DetailSelected.DecayType, null,LevelsPlotEnum.None));
        }
        if (showRTAverage && TableMasterActiveRow != null)
        {
            SpectreActiveRow.Add(TableMasterActiveRow);
        }
        this.MainVM.AnalisiAttiva?.Reverberation.DecayPlot.DinamicaChanged();
        this.MainVM.BuildingTree.ProjectVM?.AllineaBuildingTree(TableMasterActiveRow?.Details, 3);
    }
    /// <summary>
    /// The simplified view shows only bands that some loaded recording has. The full view shows the
    /// complete third-octave list.
    /// </summary>
    internal void SetBands(bool simplifyView)
    {
        this.Bands = simplifyView ? _overAllBands : OctaveMeasureDoc.GetThirdBands();
    }

    /// <summary>
    /// Warms MainVM.CachedMeasures and merges bands for every recording of the position. The loaded
    /// histories are discarded.
    /// </summary>
    public void InitReverberation(SourcePosition position)
    {
        foreach (var m in position.Misure[3].Misure)
        {
            LoadSingleMeasure(m);
        }
    }
    #endregion

    #region private methods

    /// <summary>
    /// On the first call, selecting band 0 fires the BandSelected cascade. Later calls only redraw
    /// the time plot before the table is refreshed.
    /// </summary>
    internal void ColumnsInitialized()
    {
        if (BandSelected == -1)
        {
            BandSelected = 0;
        }
        else
        {
            MainVM.AnalisiAttiva?.Reverberation?.TimePlot.DinamicaChanged(false, false);
        }
        RefreshTable(MainVM.AnalisiAttiva?.PosizioneSorgente, ShowImpulse);
    }

    /// <summary>
    /// Writes a reverberation time measured on the plot into the selected recording's value for the
    /// selected band, recomputes the master average for that band, and stores the decay in the
    /// position's saved Tmax list.
    /// </summary>
    internal void SetDinamicaTime(double reverberationTime, Decadimento dec)
    {
        if(MainVM?.AnalisiAttiva?.PosizioneSorgente != null && MainVM.CurrentProject != null && 
            reverberationTime >= 0 && 
            TableMasterActiveRow != null && 
            0 <= BandSelected && BandSelected < Bands.Length && 
            TableMasterActiveRow.Value.Values.ContainsKey(Bands[BandSelected]) &&
            0 <= DetailSelectedIndex && DetailSelected != null
        )
        {
            var band = Bands[BandSelected];
            // The detail is looked up in the active row by DetailSelectedIndex, which the guard
            // above requires to be 0 or more.
            var v = TableMasterActiveRow.Details[DetailSelectedIndex].Value;
            v.Values[band] = reverberationTime;
            // Only the edited band's average is recomputed.
            TableMasterActiveRow.SetAverage(band);
            OnPropertyChanged(nameof(TableMaster));
            // The saved list matching the view (impulse or source) is searched by MisuraId equal
            // to the recording's Label2. Its Decadimenti are indexed by BandSelected, the same
            // index as Bands.
            var dbsv = (ShowImpulse ? MainVM.AnalisiAttiva.PosizioneSorgente.TMaxImpulse : MainVM.AnalisiAttiva.PosizioneSorgente.TMaxSource)?.FirstOrDefault(d => d.MisuraId == DetailSelected.MisuraName);
            if (dbsv?.Decadimenti.Count > BandSelected)
            {
                dbsv.Decadimenti[BandSelected] = dec;
                MainVM.CurrentProject.Status = ModifyStatus.Modified;
            }
        }
    }

    /// <summary>
    /// Recomputes the table without the cache. With force passed as true to InitTable, saved decays
    /// are ignored in favour of freshly computed ones.
    /// </summary>
    public void InitDecayIntervals(DecayType type, bool force)
    {
        if(MainVM.AnalisiAttiva?.PosizioneSorgente != null)
        {
            _ricalcola = true;
            int oldBandSelected = BandSelected;
            // Setting -1 silences the band cascade while the tables are rebuilt. Restoring the old
            // value at the end fires it once.
            BandSelected = -1;
            InitTable(MainVM.AnalisiAttiva.PosizioneSorgente, force,false);
            var cursorLeft = MainVM.TabCursori.VerticalNsCursors.FirstOrDefault(c => c.Id == ID_CURSOR_LEFT);
            if (cursorLeft != null) MainVM.TabCursori.RemoveCursor(cursorLeft);
            var cursorRight = MainVM.TabCursori.VerticalNsCursors.FirstOrDefault(c => c.Id == ID_CURSOR_RIGHT);
            if (cursorRight != null) MainVM.TabCursori.RemoveCursor(cursorRight);
            // The reload created new detail objects, so the previous selection is found again by
            // recording name in the new active row.
            if (this.DetailSelected != null)
            {
                var detail = this.TableMasterActiveRow?.Details.FirstOrDefault(d => d.MisuraName == this.DetailSelected.MisuraName);
                this.DetailSelected = detail;
            }
            MainVM.AnalisiAttiva.Reverberation.TimePlot.DinamicaChanged(false, true);
            OnPropertyChanged(nameof(TableMasterActiveRow));
            // If the old value was also -1, nothing fires.
            BandSelected = oldBandSelected;
        }
    }

    private RelayCommand _confirmReverberationDynamicCommand;
    /// <summary>
    /// Created on first access and reused afterwards. Its CanExecute always returns true.
    /// </summary>
    public RelayCommand ConfirmReverberationDynamicCommand
    {
        get
        {
            if (_confirmReverberationDynamicCommand == null)
            {
                _confirmReverberationDynamicCommand = new RelayCommand(param => this.ConfirmReverberationDynamicCommand_Execute(param), param => this.ConfirmReverberationDynamicCommand_CanExecute(param));
            }

            return _confirmReverberationDynamicCommand;
        }
    }

    /// <summary>
    /// Confirms the sector of the row passed as parameter. Every band's aggregate value is taken
    /// from that row and the sector becomes DinamicaConfermata.
    /// </summary>
    void ConfirmReverberationDynamicCommand_Execute(object obj)
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            if (MainVM.AnalisiAttiva != null && MainVM.AnalisiAttiva.Reverberation.TimePlot.Plot != null && MainVM.CurrentProject != null)
            {
                IPlotterReverberationTime plot = MainVM.AnalisiAttiva.Reverberation.TimePlot.Plot;
                // A parameter that is not a DinamicaSpectreValue becomes null, which the setter
                // ignores, leaving the current active row.
                this.TableMasterActiveRow = obj as DinamicaSpectreValue;
                for (int i = 0; i < Bands.Length; i++)
                {
                    // Passes -1 for milliseconds so each band takes the active row's value.
                    // aggiornaAggregate is true, so each band marks the project modified and
                    // re-initialises indexes.
                    SetReverberationTime(plot.ReverberationInterval, ShowImpulse, true, -1, i);
                }
                AggregateMeaning = AggregateMeaningEnum.SelectedDyanmic;
                DinamicaConfermata = Dinamica;
                TableMaster.Reset();
                SetActiveRow();
                MainVM.CurrentProject.Status = ModifyStatus.Modified;
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
        }
        BaseLogged.log.Debug("End");
    }

    bool ConfirmReverberationDynamicCommand_CanExecute(object obj)
    {
        return true;
    }

    /// <summary>
    /// Text for the aggregate's meaning, taken from resource strings. Unknown values read as
    /// Calculated, and SelectedDyanmic appends the confirmed sector in parentheses.
    /// </summary>
    public string AggregateMeaningText
    {
        get
        {
            string ret;
            switch (AggregateMeaning)
            {
                case AggregateMeaningEnum.Calculated:
                    ret = Utility.LoadString("AggregateMeaningCalculated");
                    break;

                case AggregateMeaningEnum.SelectedDyanmic:
                    ret = Utility.LoadString("AggregateMeaningSelectedDynamic") + $" ({DinamicaConfermata})";
                    break;

                case AggregateMeaningEnum.Recorded:
                    ret = Utility.LoadString("AggregateMeaningRecorded");
                    break;

                default:
                    ret = Utility.LoadString("AggregateMeaningCalculated");
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// For each sector collected in details, builds the mean history and mean decays, then the
    /// master rows, then refreshes the shown table for the current Schroeder toggle.
    /// </summary>
    public void SetMaster(SourcePosition posizioneSorgente, Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> details, Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> impulseDetails, bool withClear = false)
    {
        if (posizioneSorgente != null)
        {
            foreach (SettoriDecadimento dinamica in details.Keys)
            {
                // With withClear the mean decays are dropped first, so SetRiverberiMedi recomputes
                // them instead of keeping the old ones.
                if (withClear) DecadimentiMediPerDinamica.Remove(dinamica);
                SetRiverberiMedi(posizioneSorgente, dinamica);
                SetMasterPerDinamicaPerPosizione(details, impulseDetails, dinamica, posizioneSorgente);
            }
            RefreshTable(posizioneSorgente, MainVM.AnalisiAttiva?.Reverberation.TimePlot.ShowSchroeder);
            if (withClear)
            {
                TableMaster.Reset();
                SetActiveRow();
            }
        }
    }

    #endregion


    /// <summary>
    /// Switches one recording on or off in every sector's row. Averages are not recomputed here.
    /// </summary>
    public void ActivateMeasurement(OctaveMeasureDoc omd, bool activate)
    {
        foreach(DinamicaSpectreValue f in TableMaster)
        {
            DinamicaSpectreValue dSel = f.Details.FirstOrDefault(d => d.Value.MeasureDoc?.Id == omd.Id);
            if(dSel != null)
            {
                dSel.Value.Active = activate;
                if (dSel.Id == this.DetailSelected?.Id)
                {
                    if (!activate)
                    {
                        // Only a deactivation that hits the selected detail moves the selection.
                        // If no active detail is left, the setter ignores the null and the old
                        // selection stays.
                        this.DetailSelected = f.Details.FirstOrDefault(d => d.Value.Active);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Always reads the SettoriDecadimento.Dinamica sector, whatever the current sector is. A
    /// missing recording or band throws.
    /// </summary>
    public double GetDinamicaMaxValue(int band, string misuraName, bool impulse)
    {
        return !impulse ? DecadimentiPerDinamicaPerMisura[SettoriDecadimento.Dinamica][misuraName][band].Valori.DinamicaMax : DecadimentiImpulsePerDinamicaPerMisura[SettoriDecadimento.Dinamica][misuraName][band].Valori.DinamicaMax;
    }

    /// <summary>
    /// Rebinds the selection by recording name when it is not in the active row. It writes the
    /// field directly, so the selection cascade does not run.
    /// </summary>
    public void SetDetailSelected()
    {
        if (TableMasterActiveRow != null && DetailSelected != null && DetailSelectedIndex == -1)
        {
            _detailSelected = TableMasterActiveRow.Details.FirstOrDefault(d => d.MisuraName == DetailSelected.MisuraName);

            SetTmaxValue();
        }
    }

    /// <summary>
    /// Re-runs the backward integration for the selected recording and the current sector only.
    /// </summary>
    internal void SetRiverberiForCurrentMisuraImpulse()
    {
        var allMisure = MainVM?.CurrentProject?.GetAllMisure();
        if(DetailSelected != null && Riverberi.ContainsKey(Dinamica) && allMisure != null)
        {
            if (MainVM?.AnalisiAttiva?.PosizioneSorgente != null)
            {
                var misuraName = DetailSelected.MisuraName;
                var th = Riverberi[Dinamica].FirstOrDefault(r => r.Name == misuraName);
                var selMisura = allMisure.FirstOrDefault(m => m.Metadata.Label2 == misuraName);
                var m = MainVM.AnalisiAttiva.PosizioneSorgente.Misure[3].Misure.FirstOrDefault(m => m.Label2 == misuraName);
                if (m != null && selMisura != null)
                {
                    // Mask intervals from the recording's document sources flagged Maschera, moved
                    // onto the series time base by SullaBaseDellaSerie.
                    var sorgentiIntervalli = selMisura.Document?.Sorgenti.Where(s => s.Maschera).SelectMany(s => s.Intervalli.Select(i => SullaBaseDellaSerie(i.Internal, selMisura.FirstTimeStamp))).ToList();
                    if (th != null)
                    {
                        // A throwaway details map, so no extra impulse detail row is kept. force
                        // is true, so saved impulse Tmax data is ignored.
                        Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> tmpSingleSource = new();
                        SetImpulseReverberation(MainVM.AnalisiAttiva.PosizioneSorgente, tmpSingleSource, true, DecayType.SchroederReferenced, th, m, misuraName, DetailSelected.Value.Bands, null, sorgentiIntervalli,Dinamica);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Recomputes the quality indexes of the selected band for the selected recording from an
    /// edited decay, then republishes them.
    /// </summary>
    public void SetQualityIndexes(Decadimento decadimento)
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            var omd = MisuraSelected;
            if (omd != null && 0 <= BandSelected && BandSelected < Bands.Length)
            {
                var band = Bands[BandSelected];
                // T20 and T30 decays are found by whether their DecayLine has the band frequency
                // as a key, not by position.
                var decateT20 = DecadimentiPerDinamicaPerMisura.GetValueOrNull(SettoriDecadimento.DeterminationT20)?.GetValueOrNull(omd.Label2);
                var decateT30 = DecadimentiPerDinamicaPerMisura.GetValueOrNull(SettoriDecadimento.DeterminationT30)?.GetValueOrNull(omd.Label2);
                var currT20 = decateT20?.FirstOrDefault(d => d.DecayLine.ContainsKey(band));
                var currT30 = decateT30?.FirstOrDefault(d => d.DecayLine.ContainsKey(band));
                var indexes = SetQualityIndexForBand(band, omd.Third, currT20, currT30, decadimento);
                // Only a band that already had an entry is replaced. Bands that never qualified in
                // the full computation stay absent.
                if (QualityIndexes.GetValueOrNull(omd.Id)?.ContainsKey(band) ?? false)
                {
                    if (MainVM?.AnalisiAttiva != null)
                    {
                        QualityIndexes[omd.Id][band] = indexes;
                        MainVM.AnalisiAttiva.Reverberation.QualityIndexes = new RadObservableCollection<NsReverberationQualityIndexResult>(GetQualityIndexes());
                    }
                }
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
        }
        BaseLogged.log.Debug("End");
    }

    /// <summary>
    /// Builds one result per quality index for the selected recording, each holding a value for
    /// every band that has stored results.
    /// </summary>
    public IEnumerable<NsReverberationQualityIndexResult> GetQualityIndexes()
    {
        List<NsReverberationQualityIndexResult> ret = new();
        if (DetailSelected?.Value?.MeasureDoc != null && QualityIndexes.ContainsKey(DetailSelected.Value.MeasureDoc.Id))
        {
            var d = QualityIndexes[DetailSelected.Value.MeasureDoc.Id];

            foreach (var qi in (ReverberationQualityIndexEnum[])Enum.GetValues(typeof(ReverberationQualityIndexEnum)))
            {
                // None and NL are left out, although SetQualityIndexForBand computes NL.
                if (qi == ReverberationQualityIndexEnum.None || qi == ReverberationQualityIndexEnum.NL) continue;
                var i = new NsReverberationQualityIndexResult(qi, new Dictionary<double, ReverberationQualityIndexResult>());
                foreach (var f in d.Keys)
                {
                    // A band without a result for this index gets a placeholder with value 0 and
                    // false.
                    i.Values.Add(f, d[f].FirstOrDefault(i => i.Index == qi) ?? new ReverberationQualityIndexResult(0, false, qi));
                }
                ret.Add(i);
            }
        }
        return ret;
    }

    /// <summary>
    /// Fire and forget. It recomputes the position's T60 data from the Dinamica sector's source and
    /// impulse decays on a pool thread.
    /// </summary>
    private void AggiornaPositionTMax()
    {
        Task.Run(async () =>
        {
            // The static semaphore queues updates across every instance, so two recomputations
            // never run at once.
            await _semaphore.WaitAsync();
            try
            {
                if (TableMasterActiveRow != null && MainVM.AnalisiAttiva != null)
                {
                    var positions = TableMasterActiveRow.GetDbSpectreValue(DecadimentiPerDinamicaPerMisura[SettoriDecadimento.Dinamica], Bands);
                    var impulsePositions = TableMasterActiveRow.GetDbSpectreValue(DecadimentiImpulsePerDinamicaPerMisura[SettoriDecadimento.Dinamica], Bands);
                    MainVM.AnalisiAttiva.PosizioneSorgente?.AggiornaT60(positions, impulsePositions);
                }
            }
            finally
            {
                _semaphore.Release();
            }
        });
    }

    /// <summary>
    /// Convenience overload that reads the three toggles from the decay plot. It does nothing while
    /// that plot is absent.
    /// </summary>
    private void SetActiveRow()
    {
        var dp = MainVM.AnalisiAttiva?.Reverberation.DecayPlot;
        if(dp != null)
        {
            SetActiveRow(dp.ShowRTGlobals, dp.ShowRTAverage, dp.ShowRTDetail);
        }
    }

    /// <summary>
    /// Removes only the first row for the sector, if there is one.
    /// </summary>
    private void RemoveFromMaster(SettoriDecadimento dinamica, ObservableCollection<DinamicaSpectreValue> list)
    {
        DinamicaSpectreValue m = list.FirstOrDefault(r => r.Dinamica == dinamica);
        if (m != null)
        {
            list.Remove(m);
        }
    }

    /// <summary>
    /// Rebuilds the text of the Dinamica sector's master row to include the selected recording's
    /// maximum dynamic range for the selected band.
    /// </summary>
    protected void SetTmaxValue()
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            DinamicaSpectreValue m = TableMaster.FirstOrDefault(r => r.Dinamica == SettoriDecadimento.Dinamica);
            if (m != null)
            {
                if (_bandSelected >= 0)
                {
                    var dinamicaStr = Dinamica.ToString();
                    // The text changes only when the current sector is Dinamica, a band is
                    // selected and the selected detail is in the active row.
                    if (Dinamica == SettoriDecadimento.Dinamica &&
                        MainVM.AnalisiAttiva != null &&
                    DetailSelectedIndex >= 0 && DetailSelected != null)
                    {
                        var misuraName = DetailSelected.MisuraName;
                        var Dinamicam = GetDinamicaMaxValue(_bandSelected, DetailSelected.MisuraName, ShowImpulse);
                        // For example, a maximum of 42.4 gives "Dinamica(42)(avg)".
                        dinamicaStr += $"({Dinamicam:F0})";
                        m.DinamicaText = dinamicaStr + $"(avg)";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
        }
        BaseLogged.log.Debug("End");
    }

    /// <summary>
    /// A mask of the document (on the recording's dates) on the base of the loaded decay series, which count from
    /// DateTime.MinValue at the measure's first sample (TimeHistory.NormalizeTimeStamps).
    /// </summary>
    private static IntervalloDateTime SullaBaseDellaSerie(IntervalloDateTime maschera, DateTime inizio) =>
        new(DateTime.MinValue.AddTicks(Math.Max(0, (maschera.Start - inizio).Ticks)), DateTime.MinValue.AddTicks(Math.Max(0, (maschera.End - inizio).Ticks)));

    /// <summary>
    /// Returns a recording's time history from MainVM.CachedMeasures, or loads it, normalises its
    /// timestamps, names it after Label2 and caches it.
    /// </summary>
    private TimeHistory LoadSingleMeasure(OctaveMeasureDoc m)
    {
        // The cache key is the document Id joined directly to measureId.
        var key = m.Id + m.measureId;
        TimeHistory th = System.Collections.Generic.DictionaryExtensions.GetValueOrNull(this.MainVM.CachedMeasures, key);
        // Runs on cache hits too, so every recording passed here adds its bands to _overAllBands.
        MergeBands(m.bands);
        
        if(th == null)
        {
            th = MiriLia.NsModules.Db.TimeSerie.GetTimeHistoryByDocId4(m.Id, m.measureId, m.period, true);
            th.NormalizeTimeStamps();
            th.Name = m.Label2;
            if (MainVM.CachedMeasures.ContainsKey(key))
            {
                MainVM.CachedMeasures[key] = th;
            }
            else
            {
                MainVM.CachedMeasures.Add(key, th);
            }
        }
        return th;
    }

    /// <summary>
    /// Like SetRiverberiMedi, but the mean history's values are the dB mean of every history for
    /// the sector, not a copy of the first one. Errors are logged and rethrown.
    /// </summary>
    void SetRiverberiMediEnsemble(SourcePosition posizioneSorgente, SettoriDecadimento dinamica)
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            if (Riverberi[dinamica].Count > 0)
            {
                // Add throws if the sector already has a mean history, because nothing is removed
                // first.
                RiverberoMedio.Add(dinamica, new(Riverberi[dinamica][0]) { Values = FunzioniMatematiche.MediadB(Riverberi[dinamica].Select(r => r.Values)) });
                
                if (!DecadimentiMediPerDinamica.ContainsKey(dinamica))
                    DecadimentiMediPerDinamica.Add(dinamica, _rev.GetDecayIntervals(RiverberoMedio[dinamica], Bands.ToList(), DecayType.ConstantTime, FirstBandIndex, Configurator.Instance.MainSettings2.ReverberationSettings,dinamica));
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
            throw;
        }
        BaseLogged.log.Debug("End");
    }

    /// <summary>
    /// Builds the sector's mean history from the first recording's history and computes its
    /// constant-time decay intervals when none are stored. Errors are logged and rethrown.
    /// </summary>
    void SetRiverberiMedi(SourcePosition posizioneSorgente, SettoriDecadimento dinamica)
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            if (Riverberi[dinamica].Count > 0)
            {
                if (RiverberoMedio.ContainsKey(dinamica))
                {
                    RiverberoMedio.Remove(dinamica);
                }
                // Any previous mean history is removed first, so repeated calls replace it.
                RiverberoMedio.Add(dinamica, new(Riverberi[dinamica][0]));
                if (!DecadimentiMediPerDinamica.ContainsKey(dinamica))
                    DecadimentiMediPerDinamica.Add(dinamica, _rev.GetDecayIntervals(RiverberoMedio[dinamica], Bands.ToList(), DecayType.ConstantTime, FirstBandIndex, Configurator.Instance.MainSettings2.ReverberationSettings, dinamica));
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
            throw;
        }
        BaseLogged.log.Debug("End");
    }

    /// <summary>
    /// Computes, for every active recording, the decay type, the per-band decays for each sector,
    /// attachment rows, quality indexes and the backward-integrated decays. Histories are loaded up
    /// front in parallel and processed in order.
    /// </summary>
    private void LoadAllMeasures(SourcePosition posizioneSorgente, Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> details, Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> impulseDetails, bool force)
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            var typeDecay = DecayType.Unknown;
            DecadimentiPerDinamicaPerMisura.Clear();
            DecadimentiImpulsePerDinamicaPerMisura.Clear();
            List<OctaveMeasureDoc> misure = posizioneSorgente.Misure[3].Misure;
            double lowFrequencyBand = MainVM?.CurrentProject?.Building?.LowFrequencyBand ?? 0;
            double highFrequencyBand = MainVM?.CurrentProject?.Building?.HighFrequencyBand ?? double.MaxValue;
            var allMisure = MainVM?.CurrentProject?.GetAllMisure();
            // The returned array lines up with misure by index, and entries can be null if loading
            // failed.
            var measurements = LoadAllTimeHistories(misure, allMisure);
            if (measurements.Any())
            {
                for (int misuraIndex = 0; misuraIndex < misure.Count; misuraIndex++)
                {
                    var th = measurements[misuraIndex];
                    var m = misure[misuraIndex];
                    // Inactive recordings get no decays, no detail rows and no impulse task.
                    if (m.Active)
                    {
                        var misuraName = m.Label2;
                        MiriLia.NsModules.Model.Misura? selMisura = allMisure?.FirstOrDefault(misura => misura.Id == m.Id);
                        // Once Bands is set (a reload), it is used for every recording. On a first
                        // load each recording's own bands within the building range are used.
                        var bands = Bands?.Length > 0 ? Bands : m.bands.Where(b => lowFrequencyBand <= b && b <= highFrequencyBand).ToArray();
                        typeDecay = _rev.IdentifyTypeDecay(th, bands);
                        // The first recording fixes the position's decay type. A later recording
                        // of another type turns it into Mixed for good.
                        if (posizioneSorgente.DecayType == DecayType.Unknown) posizioneSorgente.DecayType = typeDecay;
                        if (posizioneSorgente.DecayType != typeDecay) posizioneSorgente.DecayType = DecayType.Mixed;
                        // The index of the low limit in this recording's bands, or -1 if the band
                        // is missing. It must be set before the decays are computed, because they
                        // read time-history columns through it.
                        FirstBandIndex = m.bands.IndexOf(lowFrequencyBand);
                        var decadimenti = posizioneSorgente.GetDecadimenti(false, m.Id);
                        var decadimentiPerMisura = GetDecadimentiPerBandaPerMisura(th, bands, decadimenti, DecayType.ConstantTime);
                        
                        // Attachment rows are parsed before the source loop so that
                        // SetRiverberiForMisura can append them to the details.
                        var attachmentRev = ParseAttachmentReverberation(m, posizioneSorgente, th);
                        
                        SetRiverberiForMisura(posizioneSorgente, details, force, typeDecay, th, m, bands, decadimentiPerMisura, attachmentRev);
                        // Must follow SetRiverberiForMisura, because the quality indexes read the
                        // Dinamica, T20 and T30 decays stored there.
                        SetQualityIndexes(m, bands);

                        var indexSet = new AutoResetEvent(false);
                        BackwardIntegrationTasks.Add(Task.Run(() =>
                        {
                            // The lambda captures the single loop variable, so the index is copied
                            // before the next iteration can change it.
                            var currentMisuraIndex = misuraIndex;
                            indexSet.Set();
                            SetRiverberiForMisuraImpulse(posizioneSorgente, impulseDetails, force, typeDecay, currentMisuraIndex, th, m, misuraName, selMisura, bands, attachmentRev);
                        }));
                        // Blocks the UI thread until the task started above has copied its index,
                        // then until its integration has finished, so the next recording does not
                        // change shared dictionaries or FirstBandIndex while it runs.
                        indexSet.WaitOne();
                        BackwardIntegrationTasks[BackwardIntegrationTasks.Count - 1].Wait();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
            throw;
        }
        BaseLogged.log.Debug("End");
    }

    /// <summary>
    /// Rebuilds a recording's quality indexes band by band from its stored Dinamica, T20 and T30
    /// decays. It does nothing unless the static ReverberationQualityIndex is set, and errors are
    /// logged at debug level only.
    /// </summary>
    void SetQualityIndexes(OctaveMeasureDoc omd, double[] bands)
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            if (MiriLia.NsModules.Model.Analisi.ReverberationQualityIndex != null)
            {
                if (QualityIndexes.ContainsKey(omd.Id))
                {
                    QualityIndexes.Remove(omd.Id);
                }
                var d = new Dictionary<double, List<ReverberationQualityIndexResult>>();
                for (int band = 0; band < bands.Length; band++)
                {
                    var currDinamica = System.Collections.Generic.DictionaryExtensions.GetValueOrNull(this.DecadimentiPerDinamicaPerMisura, SettoriDecadimento.Dinamica)?.GetValueOrNull(omd.Label2);
                    var currT20 = System.Collections.Generic.DictionaryExtensions.GetValueOrNull(this.DecadimentiPerDinamicaPerMisura, SettoriDecadimento.DeterminationT20)?.GetValueOrNull(omd.Label2);
                    var currT30 = System.Collections.Generic.DictionaryExtensions.GetValueOrNull(this.DecadimentiPerDinamicaPerMisura, SettoriDecadimento.DeterminationT30)?.GetValueOrNull(omd.Label2);
                    double bandValue = bands[band];
                    bool isThird = omd.Third;
                    // A band qualifies only if its Dinamica decay exists, T20 or T30 exists, the
                    // decay has a line, and it carries a DeterminationT10 sector.
                    if (currDinamica?.Count > band)
                    {
                        if (currT20?.Count > band || currT30?.Count > band)
                        {
                            var dec = currDinamica[band];
                            var decT20 = currT20?.Count > band ? currT20[band] : null;
                            var decT30 = currT30?.Count > band ? currT30[band] : null;
                            if (dec.DecayLine.Count > 0 && dec.Valori.Settori.ContainsKey(SettoriDecadimento.DeterminationT10))
                            {
                                var indexes = SetQualityIndexForBand(bandValue, isThird, decT20, decT30, dec);
                                d.Add(bandValue, indexes);
                            }
                        }
                    }
                }
                QualityIndexes.Add(omd.Id, d);
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Debug(ex);
        }
        BaseLogged.log.Debug("End");
    }

    /// <summary>
    /// Returns the quality results for one band, in this order: BT, then BKMax or BKT20, then Co,
    /// Cu and NL. The list is empty when T20 or T30 has no line for the band.
    /// </summary>
    private static List<ReverberationQualityIndexResult> SetQualityIndexForBand(double band, bool isThird, Decadimento? decT20, Decadimento? decT30, Decadimento dec)
    {
        BaseLogged.log.Debug("Begin");
        List<ReverberationQualityIndexResult> ret = new();
        try
        {
            if (decT30?.DecayLine.ContainsKey(band) == true && decT20?.DecayLine.ContainsKey(band) == true)
            {
                // Reverberation times are divided by 1000 before use. For example, 1250 becomes
                // 1.25.
                double t30 = decT30.DecayLine[band].TempoDiRiverbero / 1000;
                double t20 = decT20.DecayLine[band].TempoDiRiverbero / 1000;
                if (MiriLia.NsModules.Model.Analisi.ReverberationQualityIndex != null)
                {
                    ret.Add(MiriLia.NsModules.Model.Analisi.ReverberationQualityIndex.BT(band, isThird, dec.DecayLine[band].TempoDiRiverbero / 1000));
                    // BKMax is used when the decay has a T30. Otherwise BKT20 is used when it has
                    // a T20, and with neither no BK result is added.
                    if (dec.Valori.T30 > 0)
                    {
                        ret.Add(MiriLia.NsModules.Model.Analisi.ReverberationQualityIndex.BKMax(dec.Valori.Max, dec.Valori.Settori[SettoriDecadimento.DeterminationT10].Max));
                    }
                    else if (dec.Valori.T20 > 0)
                    {
                        ret.Add(MiriLia.NsModules.Model.Analisi.ReverberationQualityIndex.BKT20(dec.Valori.T20, dec.Valori.Settori[SettoriDecadimento.DeterminationT10].Max));
                    }
                    ret.Add(MiriLia.NsModules.Model.Analisi.ReverberationQualityIndex.Co(dec.DecayLine[band].Correlation));
                    ret.Add(MiriLia.NsModules.Model.Analisi.ReverberationQualityIndex.Cu(t20, t30));
                    ret.Add(MiriLia.NsModules.Model.Analisi.ReverberationQualityIndex.NL(dec.DecayLine[band].Correlation));
                }
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
        }
        return ret;
    }

    /// <summary>
    /// Builds backward-integrated decays for one recording. Only SchroederReferenced recordings are
    /// integrated.
    /// </summary>
    public void SetRiverberiForMisuraImpulse(SourcePosition posizioneSorgente, Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> impulseDetails, bool force, DecayType typeDecay, int misuraIndex, TimeHistory th, OctaveMeasureDoc m, string misuraName, MiriLia.NsModules.Model.Misura selMisura, double[] bands, Dictionary<SettoriDecadimento, ValueTuple<DinamicaSpectreValue, List<Decadimento>>> attachmentRev)
    {
        var d = typeDecay == DecayType.SchroederReferenced ? SettoriDecadimento.DinamicaReferencedSchroeder : SettoriDecadimento.DinamicaSchroeder;
        if (typeDecay == DecayType.SchroederReferenced)
        {
            List<IntervalloDateTime> sorgentiIntervalli = selMisura?.Document?.Sorgenti.Where(s => s.Maschera).SelectMany(s => s.Intervalli.Select(i => SullaBaseDellaSerie(i.Internal, selMisura.FirstTimeStamp))).ToList();
            // Walks the sectors by their numeric order, from DinamicaReferencedSchroeder up to
            // Dinamica inclusive.
            for (SettoriDecadimento currentDynamic = d; currentDynamic <= SettoriDecadimento.Dinamica; currentDynamic++)
            {
                // A sector is integrated only if its source-side decay map holds more entries than
                // misuraIndex.
                if (DecadimentiPerDinamicaPerMisura.ContainsKey(currentDynamic) && DecadimentiPerDinamicaPerMisura[currentDynamic].Count > misuraIndex)
                {
                    SetImpulseReverberation(posizioneSorgente, impulseDetails, force, typeDecay, th, m, misuraName, bands, attachmentRev, sorgentiIntervalli, currentDynamic);
                }
            }
        }
    }
    /// <summary>
    /// Integrates every band of the history into a new history of the same length and period. It
    /// then computes decays on the result, stores them with aggregate key 2, and appends a matching
    /// Schroeder attachment row.
    /// </summary>
    private void SetImpulseReverberation(SourcePosition posizioneSorgente, Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> impulseDetails, bool force, DecayType typeDecay, TimeHistory th, OctaveMeasureDoc m, string misuraName, double[] bands, Dictionary<SettoriDecadimento, ValueTuple<DinamicaSpectreValue, List<Decadimento>>> attachmentRev, List<IntervalloDateTime> sorgentiIntervalli,SettoriDecadimento dinamica)
    {
        // Shared by the parallel band loop below. Each band writes only its own column.
        TimeHistory thImpulse = new TimeHistory(th.Count) { Period = th.Period, Name = th.Name };
        if (DecadimentiPerDinamicaPerMisura.GetValueOrDefault(dinamica)?.ContainsKey(misuraName) ?? false)
        {
            // IsCompleted is false only when the loop is stopped early, which this body never
            // does.
            if (Parallel.For(0, bands.Length, (i) =>
            {
                // BackwardIntegration moves the End of the interval it receives, so it gets a new
                // IntervalloDateTime built from the stored interval, or the whole history when
                // there is none.
                IntervalloDateTime dec = new IntervalloDateTime(DecadimentiPerDinamicaPerMisura[dinamica][misuraName][i].Intervallo ?? th.InteroIntervallo);
                BackwardIntegration(dec, th, i, thImpulse, sorgentiIntervalli);
            }).IsCompleted)
            {
                var decadimentiPerMisuraImpulse = GetDecadimentiPerBandaPerMisura(thImpulse, bands, posizioneSorgente.GetDecadimenti(true, m.Id), DecayType.SchroederReferenced);
                SetDecadimentiPerMisuraPerDinamica(posizioneSorgente, impulseDetails, typeDecay, m, thImpulse, bands, decadimentiPerMisuraImpulse, dinamica, ImpulseRiverberi, DecadimentiImpulsePerDinamicaPerMisura, 2, force);
                // Only attachment rows of type SchroederReferenced join the impulse details, and
                // only when the sector already has details.
                if (attachmentRev?.Count > 0 && attachmentRev.ContainsKey(dinamica) && attachmentRev[dinamica].Item1.DecayType == DecayType.SchroederReferenced && impulseDetails.ContainsKey(dinamica))
                {
                    impulseDetails[dinamica].Add(attachmentRev[dinamica].Item1);
                    attachmentRev[dinamica].Item1.Value.SetPairDetail(attachmentRev[dinamica].Item1, impulseDetails[dinamica]);
                }
            }
        }
    }

    /// <summary>
    /// Stores the source-side decays of one recording for each sector from the starting one up to
    /// Dinamica, and appends constant-time attachment rows.
    /// </summary>
    void SetRiverberiForMisura(SourcePosition posizioneSorgente, Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> details, bool force, DecayType typeDecay, TimeHistory th, OctaveMeasureDoc m, double[] bands, List<Decadimento> decadimentiPerMisura, Dictionary<SettoriDecadimento, ValueTuple<DinamicaSpectreValue, List<Decadimento>>> attachmentRev)
    {
        for (SettoriDecadimento currentDynamic = typeDecay == DecayType.SchroederReferenced ? SettoriDecadimento.DinamicaReferencedSchroeder : SettoriDecadimento.DinamicaSchroeder; currentDynamic <= SettoriDecadimento.Dinamica; currentDynamic++)
        {
            SetDecadimentiPerMisuraPerDinamica(posizioneSorgente, details, typeDecay, m, th, bands, decadimentiPerMisura, currentDynamic, Riverberi, DecadimentiPerDinamicaPerMisura, 1, force);
            if (attachmentRev?.Count > 0 && attachmentRev.ContainsKey(currentDynamic) && attachmentRev[currentDynamic].Item1.DecayType == DecayType.ConstantTime && details.ContainsKey(currentDynamic))
            {
                details[currentDynamic].Add(attachmentRev[currentDynamic].Item1);
                attachmentRev[currentDynamic].Item1.Value.SetPairDetail(attachmentRev[currentDynamic].Item1, details[currentDynamic]);
                // Attachment decays are kept beside the recording's own under Label2 followed by
                // "_attach".
                DecadimentiPerDinamicaPerMisura[currentDynamic].Add(m.Label2 + "_attach", attachmentRev[currentDynamic].Item2);
            }
        }
    }

    
    /// <summary>
    /// Loads every recording's history in parallel into an array that lines up with misure.
    /// </summary>
    private TimeHistory[] LoadAllTimeHistories(List<OctaveMeasureDoc> misure, List<MiriLia.NsModules.Model.Misura>? allMisure)
    {
        BaseLogged.log.Debug("Begin");
        var ret = new TimeHistory[misure.Count];
        try
        {
            if (allMisure != null)
            {
                // When allMisure is null nothing is loaded and every entry stays null. Any
                // exception also returns an array of nulls.
                Parallel.For(0, misure.Count, misuraIndex =>
                {
                    OctaveMeasureDoc m = misure[misuraIndex];
                    ret[misuraIndex] = LoadSingleMeasure(m);
                });
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
            ret = new TimeHistory[misure.Count];
        }
        return ret;
    }
    /// <summary>
    /// Returns the first attachment of type "REVERBERATION" from the recording's document. Its file
    /// is loaded only when its first source position matches this position.
    /// </summary>
    private SoundSessionAttachment? GetAttachmentReverberation(OctaveMeasureDoc m, SourcePosition posizioneSorgente)
    {
        var doc = MiriLia.NsModules.Model.NsDocument.FromMeasurmentRef(MainVM.CurrentProject, m.Id);
        
        SoundSessionAttachment? att = null;
        if (doc?.Attachments.Count > 0)
        {
            // An attachment whose position does not match is still returned, without loaded
            // content.
            att = doc.Attachments.FirstOrDefault(a => a.Type == "REVERBERATION");
            if (att?.Metadata?.SourcePosition?.Length > 0 && posizioneSorgente.EqualsToInstr(att.Metadata.SourcePosition[0]))
            {
                if (MainVM.CurrentProject != null)
                    att.Attachment = MiriLia.NsModules.Db.TimeSerie.GetAttachment(MainVM.CurrentProject.Id, att.FileName);
            }
        }
        return att;
    }
    /// <summary>
    /// Turns the first value line of a reverberation attachment into one inactive detail row and
    /// per-band decays for each sector the attachment lists.
    /// </summary>
    private Dictionary<SettoriDecadimento, ValueTuple<DinamicaSpectreValue, List<Decadimento>>> ParseAttachmentReverberation(OctaveMeasureDoc m, SourcePosition posizioneSorgente, TimeHistory th)
    {
        BaseLogged.log.Debug("Begin");
        Dictionary<SettoriDecadimento, ValueTuple<DinamicaSpectreValue, List<Decadimento>>> ret = new();
        try
        {
            var rev = MiriLia.NsModules.NsIsolation.Model.NsInstrReverberationDefinition.FromReverberationAttachment(GetAttachmentReverberation(m, posizioneSorgente));
            if (rev.Item1 != null && rev.Item2.Count > 0)
            {
                // Each listed sector uses a block of band_number times Factor values. z counts the
                // sectors found so far, so it selects the block.
                int tot = rev.Item1.band_number * rev.Item1.Factor;
                var nsInstrValueLine = rev.Item2.FirstOrDefault();
                if (nsInstrValueLine != null)
                {

                    int z = 0;
                    for (int currentDynamic = (int)SettoriDecadimento.DinamicaReferencedSchroeder; currentDynamic <= (int)SettoriDecadimento.Dinamica; currentDynamic++)
                    {
                        if (rev.Item1.Dinamiche.Contains((SettoriDecadimento)currentDynamic))
                        {
                            double band_start = rev.Item1.band_start;
                            double band_end = rev.Item1.last_band;
                            int metafield_count = rev.Item1.metafields.Count;
                            List<double> bandValues = new List<double>();
                            int firstIndexBand = m.bands.IndexOf(band_start);
                            List<Decadimento> decsInterni = new List<Decadimento>();

                            for (int i = 0; i < rev.Item1.band_number; i++)
                            {
                                // Inside a block, times come first, then values at +band_number,
                                // then deviations at +2 times band_number. For example, with
                                // band_number 10, Factor 3 and z 1, band 2 reads 32, 42 and 52.
                                int ind = i + z * tot;
                                int valInd = ind + rev.Item1.band_number;
                                int devInd = ind + (2 * rev.Item1.band_number);
                                // The time is scaled by 1000 and truncated. For example, 1.2345
                                // becomes 1234.
                                int val = (int)((nsInstrValueLine.Values[ind] ?? 0) * 1000);
                                double value = nsInstrValueLine.Values[valInd] ?? 0;
                                double dev = nsInstrValueLine.Values[devInd] ?? 0;
                                int bandIndex = i + firstIndexBand;
                                bandValues.Add(val);
                                var singleTh = th.GetSingleValueTimehistory(bandIndex);
                                // Bands without a positive time get an empty Decadimento, so the
                                // list still has one entry per band.
                                if (val > 0)
                                {
                                    decsInterni.Add(NsInstrDecdimento.CalcolaDecadimento((SettoriDecadimento)currentDynamic, (int)nsInstrValueLine.Time, val, 5, singleTh, m.bands[bandIndex], value, dev));
                                }
                                else
                                {
                                    decsInterni.Add(new Decadimento());
                                }
                            }

                            // The row is marked FromAttachment and created inactive, so the
                            // averages leave it out until it is activated.
                            SpectreValueReverberation v = new SpectreValueReverberation((SettoriDecadimento)currentDynamic, rev.Item1.bands, bandValues.ToArray(), m.Label2, m) { FromAttachment = true, Active = false };
                            var d = new DinamicaSpectreValue(m.Label2, (SettoriDecadimento)currentDynamic, v, this, nsInstrValueLine.Type);
                            ret.Add((SettoriDecadimento)currentDynamic, new(d, decsInterni));
                            z++;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
            throw;
        }
        BaseLogged.log.Debug("End");
        return ret;
    }

    /// <summary>
    /// Decay types are cached by history Name (the recording's Label2). The value is read from the
    /// cache or identified, then written back.
    /// </summary>
    private DecayType GetDecayType(TimeHistory th, double[] bands)
    {
        DecayType ret = this.MainVM?.CachedDecayType.ContainsKey(th.Name) ?? false ? this.MainVM.CachedDecayType[th.Name] : _rev.IdentifyTypeDecay(th, bands);
        if (this.MainVM != null)
        {
            if (this.MainVM.CachedDecayType.ContainsKey(th.Name))
            {
                this.MainVM.CachedDecayType[th.Name] = ret;
            }
            else
            {
                this.MainVM.CachedDecayType.Add(th.Name, ret);
            }
        }
        return ret;
    }
    /// <summary>
    /// Computes a recording's reverberation times for one sector, updates the aggregate, and
    /// records the detail row, history and decays when at least one time is nonzero.
    /// </summary>
    private void SetDecadimentiPerMisuraPerDinamica(SourcePosition posizioneSorgente, Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> details, DecayType typeDecay, OctaveMeasureDoc m, TimeHistory th, double[] bands, List<Decadimento> decadimentiPerMisura, SettoriDecadimento dinamica, Dictionary<SettoriDecadimento, List<TimeHistory>> riverberi, Dictionary<SettoriDecadimento, Dictionary<string, List<Decadimento>>> decadimentiPerDinamicaPerMisura, int aggIndex, bool ignoraDb)
    {
        var tmaxSaved = aggIndex == 1 ? posizioneSorgente.TMaxSourceLoaded : posizioneSorgente.TMaxImpulseLoaded;
        // Saved Tmax decays (key 1 means source, 2 impulse) replace computed ones only for the
        // Dinamica sector and only when the database is not being ignored.
        var decadimentiFrom = dinamica == SettoriDecadimento.Dinamica && !ignoraDb ? tmaxSaved?.FirstOrDefault(dbsv => dbsv.MisuraId == m.Label2)?.Decadimenti : null;
        List <Decadimento> decadimentiPerBande;
        decadimentiPerBande = decadimentiFrom == null
            ? decadimentiPerMisura.Select(item => item.DeepCopy()).ToList()
            : decadimentiFrom;
        CalcolaTempiDiRiverbero(th, decadimentiPerBande, bands,dinamica, DecayType.ConstantTime);
        SetReverberationTime(decadimentiPerBande, posizioneSorgente, aggIndex, true, bands, m, ignoraDb);
        var reverberationsTimes = GetReverberationTimes(decadimentiPerBande, bands);
        // An all-zero result adds nothing, so the recording gets no row, history or decay entry
        // for this sector.
        if(reverberationsTimes.All(v => v == 0))
        {
            return;
        }
        SpectreValueReverberation vr = new SpectreValueReverberation(dinamica, bands,reverberationsTimes, dinamica.ToString(), m);
        if (!details.ContainsKey(dinamica))
        {
            details.Add(dinamica, new List<DinamicaSpectreValue>());
        }
        DinamicaSpectreValue vm = new DinamicaSpectreValue(m.Label(true), dinamica, vr, this, typeDecay);
        details[dinamica].Add(vm);
        if (!riverberi.ContainsKey(dinamica))
        {
            riverberi.Add(dinamica, new List<TimeHistory>());
        }

        riverberi[dinamica].Add(th);
        // The recording's decay type is taken from the last band's decay.
        m.DecayType = decadimentiPerBande[decadimentiPerBande.Count - 1].DecayType;
        if (!decadimentiPerDinamicaPerMisura.ContainsKey(dinamica))
        {
            decadimentiPerDinamicaPerMisura.Add(dinamica, new());
        }
        decadimentiPerDinamicaPerMisura[dinamica].Add(m.Label2, decadimentiPerBande);
    }

    /// <summary>
    /// Computes reverberation times band by band. Bands without an interval are skipped.
    /// </summary>
    void CalcolaTempiDiRiverbero(TimeHistory th, List<Decadimento> singolo, double[] bands, SettoriDecadimento dinamica, DecayType decayType)
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            for (int i = 0; i < bands.Length; i++)
            {
                Decadimento dec = singolo[i];
                if (dec.Intervallo != null)
                {
                    // A decay that already has a line but no interval for this sector only gets
                    // its interval recorded as that sector, without recalculation.
                    if (!dec.Valori.Settori.ContainsKey(dinamica) && dec.DecayLine.Count > 0)
                    {
                        dec.Valori.Settori.Add(dinamica, dec.Intervallo);
                        continue;
                    }
                    // Column i + FirstBandIndex of the history holds band i. For example, i 0 with
                    // offset 3 reads column 3.
                    TimeHistory singleTh = th.GetSingleValueTimehistory(i + FirstBandIndex);
                    CalcolaTempiDiRiverbero(singleTh, bands[i], dinamica, decayType, dec);
                }
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
        }
        BaseLogged.log.Debug("End");
    }

    /// <summary>
    /// Limits the history to the decay's interval for the sector and computes the reverberation
    /// time from it. Nothing happens without such an interval or history.
    /// </summary>
    public void CalcolaTempiDiRiverbero(TimeHistory th, double band, SettoriDecadimento dinamica, DecayType decayType, Decadimento dec)
    {
        try
        {
            if (dec.Valori.Settori.ContainsKey(dinamica) && th != null)
            {
                var th2 = th.Filtra(new IntervalloDateTime(dec.Valori.Settori[dinamica].Start, dec.Valori.Settori[dinamica].End));
                // Timestamps are passed as OLE Automation dates. The calculation runs only when
                // the timestamps and values are non-empty and of equal length.
                double[] timestamps = th2.Timestamps.Select(ts => ts.ToOADate()).ToArray();
                double[] values = th2.FirstValues.ToArray();
                if (timestamps.Length > 0 && values.Length == timestamps.Length)
                {
                    _rev.CalcolaTempiDiRiverbero(dec, band, decayType, dinamica, th2.Timestamps.Select(ts => ts.ToOADate()).ToArray(), th2.FirstValues.ToArray());
                }
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
        }
    }

    /// <summary>
    /// Returns one decay per band in bands order. A decay saved for the band frequency is used as
    /// is; otherwise it is computed from the history.
    /// </summary>
    private List<Decadimento> GetDecadimentiPerBandaPerMisura(TimeHistory th, double[] bands, Dictionary<double, Decadimento> decadimentiSaved, DecayType decayType)
    {
        List<Decadimento> ret = new();

        Decadimento[] decVec = new Decadimento[bands.Length];

        for (int band = 0; band < bands.Length; band++)
        {
            // Saved decays are keyed by band frequency.
            var d = decadimentiSaved?.GetValueOrDefault(bands[band]);
            if (d != null)
            {
                decVec[band] = d;
            }
            else
            {
                int tmpBand = band;
                if (this.FirstBandIndex > 0)
                {
                    tmpBand += FirstBandIndex;
                }
                var singleTh = th.GetSingleValueTimehistory(band + FirstBandIndex);
                var dec = _rev.GetSingleDecayIntervals(singleTh, decayType);
                if(dec == null || dec.Intervallo == null || dec.Valori == null)
                {
                    // A failed detection still fills the slot, with a new Decadimento built from
                    // the engine's Scarto, so the list keeps one entry per band.
                    decVec[band] = new (_rev.Scarto);
                    continue;
                }
                // The dynamic range is measured from the decay start up to the start of the
                // RumoreDiFondo sector, or the decay end, plus 500 ms.
                IntervalloDateTime interv = new IntervalloDateTime(dec.Intervallo.Start, (dec.Valori.Settori.GetValueOrNull(SettoriDecadimento.RumoreDiFondo))?.Start ?? dec.Intervallo.End);
                interv.End = interv.End.AddMilliseconds(500);
                var th2 = singleTh.Filtra(interv);
                var dinamicaMax = _rev.GetDinamicaMassima(th2, 0, dec.Intervallo, dec.Valori.Max, decayType, Configurator.Instance.MainSettings2.ReverberationSettings);
                dec.Valori.DinamicaMax = dinamicaMax.Item1;
                dec.Valori.Settori.Add(SettoriDecadimento.Dinamica, dinamicaMax.Item2);
                decVec[band] = dec;
            }
        }
        return decVec.ToList();
    }

    /// <summary>
    /// Adds the bands not already present and sorts the result. For example, {125, 250} merged with
    /// {100, 125, 160} gives {100, 125, 160, 250}.
    /// </summary>
    private void MergeBands(List<double> bands)
    {
        lock (_overAllBandsLock)
        {
            var overAll = _overAllBands.ToList();
            for (int i = 0; i < bands.Count; i++)
            {
                if (Array.IndexOf(_overAllBands, bands[i]) == -1)
                    overAll.Add(bands[i]);
            }
            overAll.Sort();
            _overAllBands = overAll.ToArray();
        }
    }

    /// <summary>
    /// Returns the index of the first decay that has an interval, or -1 when none has one.
    /// </summary>
    private int GetFirstBand(List<Decadimento> decadimenti)
    {
        int firstBand = -1;
        for (int i = 0; i < decadimenti.Count; i++)
        {
            if (decadimenti[i].Intervallo != null)
            {
                firstBand = i;
                break;
            }
        }
        return firstBand;
    }

    /// <summary>
    /// Averages, band by band, the active recordings' values for one sector into the master rows.
    /// The impulse average is taken from the impulse details for the same sector.
    /// </summary>
    private void SetMasterPerDinamicaPerPosizione(Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> details, Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> impulseDetails, SettoriDecadimento dinamica, SourcePosition posizioneSorgente)
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            var avgBands = new double[Bands.Length];
            var tmpBands = new double[Bands.Length];
            var impBands = new double[Bands.Length];
            for (int i = 0; i < Bands.Length; i++)
            {
                // Stops at the first band index that some detail row does not reach, leaving later
                // bands at 0.
                if (details[dinamica].Any(v => v.Value.ArrayValues.Length <= i)) break;
                var bandValues = details[dinamica].Where(sv => sv.Value.Active).Select(sv => sv.Value.ArrayValues[i]).ToArray();
                if (bandValues.Length > 0)
                {
                    avgBands[i] = bandValues.Average();
                    tmpBands[i] = avgBands[i];
                    // A null impulse list also stops the loop. For example, active values 800, 900
                    // and 1000 average to 900.
                    if (impulseDetails.ContainsKey(dinamica) && (impulseDetails[dinamica]?.Any(v => v.Value.ArrayValues.Length <= i) ?? true)) break;
                    if (impulseDetails.ContainsKey(dinamica))
                    {
                        bandValues = impulseDetails[dinamica].Where(sv => sv.Value.Active).Select(sv => sv.Value.ArrayValues[i]).ToArray();
                        impBands[i] = bandValues.Length > 0 ? bandValues.Average() : 0;
                    }
                }
            }
            // The DinamicaSoundInsulation sector and sectors without stored decays get no master
            // rows.
            if (details.ContainsKey(dinamica)&& DecadimentiPerDinamicaPerMisura.ContainsKey(dinamica) && dinamica != SettoriDecadimento.DinamicaSoundInsulation)
            {
                AddMasterValue(details, dinamica, posizioneSorgente, avgBands, TableMasterBaseSource);
                AddMasterValue(details, dinamica, posizioneSorgente, tmpBands, TableMasterCalcolatoSource);
                AddMasterValue(impulseDetails, dinamica, posizioneSorgente, impBands, TableMasterCalcolatoImpulse);
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
        }
        BaseLogged.log.Debug("End");
    }

    /// <summary>
    /// Puts a sector's averages into a master collection, carrying the sector's details list.
    /// </summary>
    private void AddMasterValue(Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> details, SettoriDecadimento dinamica, SourcePosition posizioneSorgente, double[] avgBands, RadObservableCollection<DinamicaSpectreValue> list)
    {
        var vr = new SpectreValueReverberation(dinamica, Bands, avgBands, dinamica.ToString());
        if (details.ContainsKey(dinamica))
        {
            DinamicaSpectreValue oldDinamica = list?.FirstOrDefault(v => v.Dinamica == dinamica);
            var newDinamica = new DinamicaSpectreValue(string.Empty, dinamica, vr, this, posizioneSorgente.DecayType, details[dinamica]);
            // An existing row keeps its identity and only gets the new Value, so bindings to it
            // survive a reload.
            if (oldDinamica == null)
                list.Add(newDinamica);
            else
                oldDinamica.Value = newDinamica.Value;
        }
    }

    /// <summary>
    /// Builds the global spectrum for one recording from stored database times or from its decay
    /// lines. It sets AggregateMeaning accordingly and can replace the aggregate at aggIndex.
    /// </summary>
    private void SetReverberationTime(List<Decadimento> singolo, SourcePosition posizioneSorgente, int aggIndex, bool aggiornaAggregate, double[] bands, OctaveMeasureDoc omd, bool ignoraDB)
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            SpectreValue sv = new SpectreValue(0, bands, null, "GGGGGGGGGGGGG", LevelsPlotEnum.ReverberationGlobals,omd);
            // Database times win when present. Calculated times count as well while the meaning is
            // Calculated, in which case they are first copied into ReverberationTimeDB.
            if (posizioneSorgente.ReverberationTimeDB?.Count > 0 || (posizioneSorgente.ReverberationTime?.Count > 0 && AggregateMeaning == AggregateMeaningEnum.Calculated))
            {
                if (!ignoraDB)
                {
                    // Stored values are cut to this recording's band range. For example, stored 50
                    // to 5000 with bands 100 to 3150 keeps 100 to 3150.
                    if (!(posizioneSorgente.ReverberationTimeDB?.Count > 0))
                        posizioneSorgente.ReverberationTimeDB = new Dictionary<double, double>(posizioneSorgente.ReverberationTime);
                    AggregateMeaning = AggregateMeaningEnum.Recorded;
                    sv.Values = posizioneSorgente.ReverberationTimeDB
                        .Where(kv => kv.Key >= sv.Bands.First() && kv.Key <= sv.Bands.Last())
                        .ToDictionary(kv => kv.Key, kv => kv.Value);
                }
                else
                {
                    // Ignoring the database rebuilds the times from the decay lines, with 0 for
                    // bands without a line.
                    AggregateMeaning = AggregateMeaningEnum.Calculated;
                    for (int i = 0; i < bands.Length && i < singolo.Count; i++)
                    {
                        var band = bands[i];
                        if (singolo[i].DecayLine.ContainsKey(band))
                            sv.Values.Add(bands[i], singolo[i].DecayLine[band].TempoDiRiverbero);
                        else
                            sv.Values.Add(bands[i], 0);
                    }
                    posizioneSorgente.ReverberationTime = sv.Values;
                }
            }
            else
            {
                AggregateMeaning = AggregateMeaningEnum.Calculated;
                for (int i = 0; i < bands.Length && i < singolo.Count; i++)
                {
                    var band = bands[i];
                    if (singolo[i].DecayLine.ContainsKey(band))
                        sv.Values.Add(bands[i], singolo[i].DecayLine[band].TempoDiRiverbero);
                    else
                        sv.Values.Add(bands[i], 0);
                }
                posizioneSorgente.ReverberationTime = sv.Values;
            }

            // Each call replaces the aggregate, so after a load it holds the last recording and
            // sector processed.
            if (aggiornaAggregate)
            {
                AggiornaTempidiRiverberoGlobali(aggIndex, sv);
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
            throw;
        }
        BaseLogged.log.Debug("End");
    }

    /// <summary>
    /// Replaces the aggregate for the view in TableAggregate and TableAggregateTemp.
    /// </summary>
    private void AggiornaTempidiRiverberoGlobali(int aggIndex, SpectreValue sv)
    {
        try
        {
            // The same new object goes into both tables, so an edit through one is seen in the
            // other.
            SpectreValue aggregate = new SpectreValue(sv, true, LevelsPlotEnum.ReverberationGlobals);
            if (TableAggregate.ContainsKey(aggIndex))
                TableAggregate.Remove(aggIndex);
            TableAggregate.Add(aggIndex, aggregate);
            if (TableAggregateTemp.ContainsKey(aggIndex))
                TableAggregateTemp.Remove(aggIndex);
            TableAggregateTemp.Add(aggIndex, aggregate);
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
        }
    }

    /// <summary>
    /// Octave data is converted to third-octave bands. Third-octave data is returned as it is, and
    /// missing or empty input gives an empty array.
    /// </summary>
    protected double[] GetThirdOctaveValues(OctaveMeasureDoc omd, double[] decayTimes)
    {
        double[] ret = new double[0];
        if (omd != null && decayTimes != null && decayTimes.Length > 0)
        {
            ret = decayTimes;
            if (omd.Third == false)
            {
                ret = TimeHistory.ToOctaveThird(decayTimes, omd.bands.ToArray(), OctaveMeasureDoc.GetThirdBands());
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns, for each decay, the length in milliseconds of its interval for the sector, or 0
    /// when it has none.
    /// </summary>
    private double[] GetDecayTimes(List<Decadimento> decadimenti, SettoriDecadimento dinamica)
    {
        double[] ret = new double[decadimenti.Count];
        for (int i = 0; i < decadimenti.Count; i++)
        {
            ret[i] = 0;
            IntervalloDateTime interv = decadimenti[i].Valori.Settori.GetValueOrDefault(dinamica);
            if (interv != null)
            {
                ret[i] = interv.Durata.TotalMilliseconds;
            }
        }
        return ret;
    }
    /// <summary>
    /// For each band, takes the time from the first decay whose line has that band frequency, or 0
    /// when none does.
    /// </summary>
    private double[] GetReverberationTimes(List<Decadimento> decadimenti, double[] bands)
    {
        double[] ret = new double[bands.Length];
        for (int i = 0; i < bands.Length; i++)
        {
            var band = bands[i];
            ret[i] = 0;
            // The search is by frequency key, so the decay list's order does not matter.
            Decadimento d = decadimenti.FirstOrDefault(d => d.DecayLine.ContainsKey(band));
            if (d != null)
            {
                ret[i] = d.DecayLine[band].TempoDiRiverbero;
            }
        }
        return ret;
    }

    /// <summary>
    /// Recomputes FirstBandIndex from the selected recording's bands and the building's low limit.
    /// It is -1 when that band is missing.
    /// </summary>
    private void SetDetailFirstBandIndex()
    {
        if (_detailSelected != null)
        {
            var m = MainVM.AnalisiAttiva?.PosizioneSorgente?.Misure[3].Misure?.FirstOrDefault(m => m.Label2 == _detailSelected.MisuraName);
            if (m != null)
            {
                var lowFreq = MainVM?.CurrentProject?.Building?.LowFrequencyBand ?? 0;
                FirstBandIndex = m.bands.IndexOf(lowFreq);
            }
        }
    }

    /// <summary>
    /// Restores a snapshot saved by SaveTableInCache for this position, refreshes the table and
    /// selection, then removes the snapshot so it is used only once.
    /// </summary>
    private void GetCachedValues(SourcePosition posizioneSorgente)
    {
        if (MainVM != null && posizioneSorgente != null)
        {
            if (MainVM.CachedReverberationValues.ContainsKey(posizioneSorgente.Id))
            {
                // The snapshot's collections are assigned directly, so this instance takes over
                // the snapshot's objects.
                this.Riverberi = MainVM.CachedReverberationValues[posizioneSorgente.Id].Riverberi;
                this.DecadimentiMediPerDinamica = MainVM.CachedReverberationValues[posizioneSorgente.Id].DecadimentiMediPerDinamica;
                this.DecadimentiPerDinamicaPerMisura = MainVM.CachedReverberationValues[posizioneSorgente.Id].DecadimentiPerDinamicaPerMisura;
                this.Schroeder = MainVM.CachedReverberationValues[posizioneSorgente.Id].Schroeder;
                this.TableMasterCalcolatoSource = MainVM.CachedReverberationValues[posizioneSorgente.Id].TableMasterCalcolatoSource;
                this.TableMasterBaseSource = MainVM.CachedReverberationValues[posizioneSorgente.Id].TableMasterBaseSource;
                this.TableMasterCalcolatoImpulse = MainVM.CachedReverberationValues[posizioneSorgente.Id].TableMasterCalcolatoImpulse;
                this.TableMasterBaseImpulse = MainVM.CachedReverberationValues[posizioneSorgente.Id].TableMasterBaseImpulse;
                this.DecadimentiImpulsePerDinamicaPerMisura = MainVM.CachedReverberationValues[posizioneSorgente.Id].DecadimentiImpulsePerDinamicaPerMisura;
                this._overAllBands = MainVM.CachedReverberationValues[posizioneSorgente.Id].Bands;
                this.FirstBandIndex = MainVM.CachedReverberationValues[posizioneSorgente.Id].FirstBandIndex;
                this.Bands = MainVM.CachedReverberationValues[posizioneSorgente.Id].Bands;
                // The setter writes the old _rev's Scarto; a new engine is created right after
                // with the restored value.
                this.ScartoDecadimento = MainVM.CachedReverberationValues[posizioneSorgente.Id].ScartoDecadimento;
                _rev = new MiriLia.NsModules.Reverberation(ScartoDecadimento);
                this.ImpulseRiverberi = MainVM.CachedReverberationValues[posizioneSorgente.Id].ImpulseRiverberi;
                this.TableBase = MainVM.CachedReverberationValues[posizioneSorgente.Id].TableBase;
                this.TableAggregate = MainVM.CachedReverberationValues[posizioneSorgente.Id].TableAggregate;
                this.TableAggregateTemp = MainVM.CachedReverberationValues[posizioneSorgente.Id].TableAggregateTemp;
                this.Dinamica = MainVM.CachedReverberationValues[posizioneSorgente.Id].Dinamica;
                // Must run before the detail is restored, because TableMaster has to point at a
                // restored collection first.
                RefreshTable(posizioneSorgente);
                int detailSelected = MainVM.CachedReverberationValues[posizioneSorgente.Id].DetailSelectedInCache;
                if (detailSelected >= 0)
                {
                    // DetailSelectedInCache indexes Details of the row for the restored sector.
                    DetailSelected = TableMaster.FirstOrDefault(r => r.Dinamica == Dinamica)?.Details[detailSelected];
                    if (this.TableMasterActiveRow != null)
                    {
                        this.TableMasterActiveRow.Table = this;
                        this.TableMasterActiveRow.OnPropertyChanged(nameof(TableMasterActiveRow.Details));
                    }
                }
                this.BandSelected = MainVM.CachedReverberationValues[posizioneSorgente.Id].BandSelected;
                this.DinamicaConfermata = MainVM.CachedReverberationValues[posizioneSorgente.Id].DinamicaConfermata;

                // Removed last, after every restored value has been applied.
                MainVM.CachedReverberationValues.Remove(posizioneSorgente.Id);
            }
        }
    }

    /// <summary>
    /// Writes the Schroeder backward integration of one band into impulseTh's matching column.
    /// Samples past the integration limit are set to 0.
    /// </summary>
    private void BackwardIntegration(IntervalloDateTime intervallo, TimeHistory th, int band, TimeHistory impulseTh,  List<IntervalloDateTime> masks = null)
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            int tmpBand = band + FirstBandIndex;
            // The first item is the sample index where integration stops. Out-of-range results
            // leave the band unwritten.
            var limitResult = _rev.GetBackwardIntegrationLimit(th, tmpBand, masks);

            if (0 <= limitResult.Item1 && limitResult.Item1 < th.Timestamps.Length && tmpBand < th.Rank)
            {
                // The interval passed in is changed: its End moves to the limit timestamp.
                intervallo.End = th.Timestamps[limitResult.Item1];
                // Values outside the interval are zeroed, the band column is taken up to the
                // limit, and the Schroeder integral is computed with the period divided by 1000.
                double[] res = FunzioniMatematiche.Schroeder(FunzioniMatematiche.dBToPascal(th.ZeroOutside(intervallo), 4).GetValuesAt(tmpBand).Take(limitResult.Item1).ToArray(), th.Period / 1000);
                int impTs = th.Count;
                int bands = th.Rank;
                for (int ts = 0; ts < impTs; ts++)
                {
                    // Parallel band calls share rows. The lock makes sure only one call allocates
                    // a missing row, after which each call writes its own column.
                    lock (impulseTh)
                    {
                        if (impulseTh.Values[ts] == null || impulseTh.Values[ts].Length == 0)
                            impulseTh.Values[ts] = new double[bands];
                    }

                    impulseTh.Timestamps[ts] = th.Timestamps[ts];
                    // For example, a result of length 300 on a 1000-sample history fills samples 0
                    // to 299 and sets the rest to 0.
                    impulseTh.Values[ts][tmpBand] = (ts < res.Length) ? FunzioniMatematiche.PascalToDb(res[ts], 1) : 0;
                }
            }
        }
        catch (Exception ex)
        {
            BaseLogged.log.Error(ex);
        }
        BaseLogged.log.Debug("End");
    }

    /// <summary>
    /// Keeps the current detail if it is in the active row. Otherwise it selects the row's first
    /// active detail, and it does nothing when a selection is already in progress.
    /// </summary>
    protected void SetInitialDetailSelected(bool onDetailSelecting)
    {
        if (!onDetailSelecting)
        {
            var firstDetail = TableMasterActiveRow?.Details.FirstOrDefault(d => d.Value.Active);
            // Re-assigning the matched detail runs the setter's chain only when it is a different
            // object than the current one.
            if (DetailSelectedIndex >= 0 && TableMasterActiveRow != null)
            {
                DetailSelected = TableMasterActiveRow.Details[DetailSelectedIndex];
            }
            else if (firstDetail != null)
            {
                DetailSelected = firstDetail;
            }
        }
    }
}
