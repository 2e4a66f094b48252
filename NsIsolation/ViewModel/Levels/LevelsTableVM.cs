/*
 * Builds the levels table for a source position. For the receiving, source and background
 * measurement groups, it loads each measurement's time history, keeping a cache by document id.
 * Each history becomes band values within the standard's frequency range, and the active
 * measurements are averaged in dB per band. The averages are written back to the source position
 * and, when requested, stored in TableAggregate under the plot-kind number, together with a
 * receiving-minus-background row under key 12. Plots learn of changes through TableChanged, which
 * is fired on the UI dispatcher once a handler is attached.
 */
using System.Windows;
using MiriLia.NsModules.ViewModel;
using Telerik.Windows.Data;
using MiriLia.NsUtility;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Levels;

public class LevelsTableVM : BaseTableVM
{
    private bool _onRebinding = false;
    private bool _onInitTable = false;
    /// <summary>
    /// Lets the caller supply the time-series service; the other constructor keeps the default
    /// TimeSerieService instance.
    /// </summary>
    public LevelsTableVM(IsolationMainVM mainVM, BuildingPartition bp, ITimeSerieService timeserieService) : this(mainVM, bp)
    {
        _timeSerieService = timeserieService;
    }

    /// <summary>
    /// Loaded histories keyed by measurement document id; this class never clears it, so a later
    /// InitTable reuses what was loaded before.
    /// </summary>
    private Dictionary<string, TimeHistory> _timeHistories = new Dictionary<string, TimeHistory>();
    private readonly ITimeSerieService _timeSerieService = new TimeSerieService();


    public event TableChangedEventHandler TableChanged;

    /// <summary>
    /// -1 means no band is selected, and SetBandSelected also yields -1 when the band is not in the
    /// list.
    /// </summary>
    private int _bandSelected = -1;
    public int BandSelected
    {
        get => _bandSelected;
        set
        {
            _bandSelected = value;
            OnPropertyChanged(nameof(BandSelected));
        }
    }

    public LevelsTableVM(IsolationMainVM mainVM, BuildingPartition bp) : base(mainVM, bp)
    {

    }
    public bool OnRebinding
    { 
        get=>_onRebinding;
        set
        {
            _onRebinding = value;
            OnPropertyChanged(nameof(OnRebinding));
        }
    }
    public virtual void InitTable(SourcePosition posizioneSorgente, bool aggiornaAggregate = true)
    {
        BaseLogged.log.Debug("Begin");
        try
        {
            // Misure must hold four groups; receiving (index 1) and background (index 2) need
            // measurements, and source (index 0) may be empty only when the partition's noise type
            // is Impact. If any check fails, the call does nothing and the existing tables stay as
            // they were.
            if (_onInitTable==false && posizioneSorgente != null && posizioneSorgente.Misure?.Length==4 && (posizioneSorgente?.Misure[0]?.Misure?.Count > 0 || MainVM.PartitionAttiva?.Partition.NoiseType == NoiseType.Impact )&& posizioneSorgente?.Misure[1]?.Misure?.Count > 0 && posizioneSorgente?.Misure[2]?.Misure?.Count > 0)
            {

                List<SpectreValue> allSpectreValues = new List<SpectreValue>();
                
                if (aggiornaAggregate)
                {
                    // Clearing first also drops the old difference row at key 12, so aggregates
                    // from a previous position don't survive.
                    TableAggregate.Clear();
                }

                // Receiving is processed before source and background, and this order sets the row
                // order in TableBase.
                allSpectreValues.AddRange(InitTimeHistory(LevelsPlotEnum.Ricevente, posizioneSorgente.Misure[1], posizioneSorgente, aggiornaAggregate));
                allSpectreValues.AddRange(InitTimeHistory(LevelsPlotEnum.Sorgente, posizioneSorgente.Misure[0], posizioneSorgente, aggiornaAggregate));
                allSpectreValues.AddRange(InitTimeHistory(LevelsPlotEnum.Fondo, posizioneSorgente.Misure[2], posizioneSorgente, aggiornaAggregate));
                TableBase = new RadObservableCollection<SpectreValue>(allSpectreValues);
                if (aggiornaAggregate)
                {
                    // OnRebinding is held true during the aggregate rebuild; the catch resets it
                    // if something throws.
                    OnRebinding = true;
                    // Needs the receiving and background aggregates just stored by the
                    // InitTimeHistory calls above.
                    AddDifferenceRiceventeFondo();
                    OnPropertyChanged(nameof(TableAggregateValues));
                    // Runs only after all aggregates and the difference row are in place.
                    MainVM?.PartitionAttiva?.Indexes.InizializzaIndici(false);
                    OnRebinding = false;
                }
                OnPropertyChanged(nameof(TableAggregate));                
                _onInitTable = false;
            }
        }
        catch (Exception e)
        {
            // Errors rethrown by InitTimeHistory end here and are not propagated, so a failure can
            // leave the tables partly rebuilt.
            BaseLogged.log.Error(e);
            if (_onRebinding)
            {
                OnRebinding = false;
            }
        }
        BaseLogged.log.Debug("End");
    }

    private void AddDifferenceRiceventeFondo()
    {
        // Bands are taken from whichever aggregate row comes first; an empty table or an empty
        // band array means no difference row is added.
        var bands = TableAggregate.Values.FirstOrDefault()?.Bands;
        if (bands?.Length > 0)
            {
            if (TableAggregate.ContainsKey(2) && TableAggregate.ContainsKey(3))
            {
                var ricevente = TableAggregate[2];
                var fondo = TableAggregate[3];
                // Per band, receiving minus background, looking up the background value by band
                // frequency; for example, 55 dB receiving and 30 dB background at 500 Hz give 25
                // dB.
                var values = ricevente.Values.Select((v, i) => v.Value - fondo.Values[v.Key]).ToArray();

                var spettro = new SpectreValue(LevelsPlotEnum.DiffRiceventeFondo, bands, values, LevelsPlotEnum.DiffRiceventeFondo.ToString())
                {
                    Header = ResourceDictionaries.Utility.LoadString("DiffRiceventeFondoLabel"),
                };
                // Key 12 holds the difference row, which is replaced on every rebuild.
                if (TableAggregate.ContainsKey(12))
                {
                    TableAggregate[12] = spettro;
                }
                else
                {
                    TableAggregate.Add(12, spettro);
                }

            }
        }
        
    }
    /// <summary>
    /// Values come from the current TableAggregate, not from pos; key 1 is read here, 2 and 3
    /// below, and a missing row gives an empty array.
    /// </summary>
    public double[] LemittentePos(SourcePosition pos)
    {
        return TableAggregate.GetValueOrNull(1)?.Values?.Values?.ToArray() ?? Array.Empty<double>();
    }

    public double[] LriceventePos(SourcePosition pos)
    {
        return TableAggregate.GetValueOrNull(2)?.Values?.Values?.ToArray() ?? Array.Empty<double>();

    }
    public double[] LfondoPos(SourcePosition pos)
    {
        return TableAggregate.GetValueOrNull(3)?.Values?.Values?.ToArray() ?? Array.Empty<double>();
    }
    public void Refresh()
    {
        // Does nothing until RefreshAction is assigned and a partition is active.
        if (RefreshAction != null && MainVM.PartitionAttiva != null)
        {
            RefreshAction(MainVM.PartitionAttiva);
        }
    }

    internal void ShowDetailMeasurement(SpectreValue spectreValue, bool value)
    {
        // Only measurements whose history was loaded by InitTimeHistory can be shown or hidden;
        // others are ignored.
        var existHistory = _timeHistories.GetValueOrNull(spectreValue.Id);
        LevelsPlotVM from = MainVM.PartitionAttiva?.Levels.Plots[0];

        // For kinds other than the three listed, the target is the overview plot itself, so both
        // calls act on the same plot.
        var to = spectreValue.Type switch
        {
            LevelsPlotEnum.Sorgente => MainVM.PartitionAttiva?.Levels.Plots[1],
            LevelsPlotEnum.Ricevente => MainVM.PartitionAttiva?.Levels.Plots[2],
            LevelsPlotEnum.Fondo => MainVM.PartitionAttiva?.Levels.Plots[3],
            _ => from
        };

        // Both plots need a ScottPlott implementing IPlotterSpectralHistogram, otherwise nothing
        // is drawn or hidden.
        if (existHistory is not null && to?.ScottPlott is IPlotterSpectralHistogram snrPlotTo && from?.ScottPlott is IPlotterSpectralHistogram gridViewPlotFrom)
        {
            if (value)
            {
                gridViewPlotFrom.DrawSpectrals(new List<SpectreValue> { spectreValue }, null, false);
                snrPlotTo.DrawSpectrals(new List<SpectreValue> { spectreValue }, null, false);
            }
            else
            {
                snrPlotTo.HideSpectral(spectreValue.Id);
                gridViewPlotFrom.HideSpectral(spectreValue.Id);
            }
        }
    }

    public SpectreValue GetMisura(string id)
    {
        SpectreValue response = null;
        foreach (var misura in TableAggregate.Values)
        {
            if (misura.Id == id)
            {
                response = misura;
                break;
            }
            foreach (var misura2 in misura.Details)
            {
                if (misura2.Id == id)
                {
                    response = misura2;
                    break;
                }
            }
        }
        return response;
    }

    public void SetBandSelected(double selectedBand)
    {
        // Uses the band array of the first aggregate row; IndexOf matches exact doubles, so with
        // bands 100, 125 and 160, selecting 125 gives 1.
        BandSelected = TableAggregate.FirstOrDefault().Value.Bands.ToList().IndexOf(selectedBand);
    }

    /// <summary>
    /// Returns one row per measurement that has a history. It also records the standard's band
    /// range, writes the group's average onto the source position and, if aggiornaAggregate is set,
    /// replaces this kind's aggregate row.
    /// </summary>
    protected virtual List<SpectreValue> InitTimeHistory(LevelsPlotEnum tableIndex, MisurePosizione misurePos,
        SourcePosition posizioneSorgente, bool aggiornaAggregate = true)
    {

        BaseLogged.log.Debug($"Begin {tableIndex}");

        var spectreValuesToReturn = new List<SpectreValue>();
        try
        {
            // The standard comes from the active partition, or else from the configuration by the
            // building's standard name.
            var normativa = MainVM.PartitionAttiva?.Partition.Normativa ?? Configurator.Instance.GetNormativaBuilding(MainVM.CurrentProject?.Building?.NormativaMisuraName);
            // A hidden group or a missing standard returns an empty list and leaves the aggregates
            // and the source position untouched.
            if (!misurePos.IsHidden && normativa is not null)
            {
                List<OctaveMeasureDoc> misure = misurePos.Misure.ToList();
                double firstBand = normativa.FirstFrequency;
                // Looks up the standard's first frequency in the first measurement's bands, or in
                // FrequencyBand._bands3 when there are no measurements; if it is not found, the
                // index falls back to 0.
                FirstBandIndex = Array.IndexOf(misure.FirstOrDefault()?.bands.ToArray() ?? FrequencyBand._bands3, firstBand);
                if (FirstBandIndex < 0)
                {
                    FirstBandIndex = 0;
                }

                double lastBand = normativa.LastFrequency;
                FirstBand = firstBand;
                LastBand = normativa.LastFrequency;
                LastBandIndex = Array.IndexOf(misure.FirstOrDefault()?.bands.ToArray() ?? FrequencyBand._bands3, lastBand);
                if (LastBandIndex < 0)
                {
                    // If the last frequency is not found, the last index is used; for example, 21
                    // bands give 20.
                    LastBandIndex = misure.FirstOrDefault()?.bands.Count() - 1 ?? FrequencyBand._bands3.Length - 1;
                }

                // Keeps the first measurement's bands inside the inclusive range; with bands 50 to
                // 5000 and limits 100 and 3150, only 100 to 3150 remain.
                double[] bande = misure.FirstOrDefault()?.bands.Where(b => firstBand <= b && b <= lastBand).ToArray() ?? Array.Empty<double>();
                List<SpectreValue> validMeasures = new List<SpectreValue>();
                string header = tableIndex switch
                {
                    LevelsPlotEnum.Sorgente => ResourceDictionaries.Utility.LoadString("PlotSorgenteHeader"),
                    LevelsPlotEnum.Ricevente => ResourceDictionaries.Utility.LoadString("PlotRiceventeHeader"),
                    LevelsPlotEnum.Fondo => ResourceDictionaries.Utility.LoadString("PlotFondoHeader"),
                    _ => "",
                };
                for (int im = 0; im < misure.Count; im++)
                {
                    TimeHistory singleHistory = null;
                    //Return the a cached version in order to avoid load the same file twice.
                    if (_timeHistories.ContainsKey(misure[im].Id))
                    {
                        singleHistory = _timeHistories[misure[im].Id];
                    }
                    // A cached null entry is loaded again.
                    if (singleHistory == null)
                    {
                        //Return unbiased histories
                        singleHistory = _timeSerieService.GetTimeHistoryByDocId(misure[im].Id, misure[im].measureId, misure[im].period, true);
                        _timeHistories[misure[im].Id] = singleHistory;
                    }
                    // A measurement with a missing or empty history produces no row.
                    if (singleHistory?.Count > 0)
                    {
                        var values = GetBandsValues(misure[im], singleHistory, bande);
                        var spectreValue = new SpectreValue(tableIndex, bande, values, misure[im].Id, misure[im])
                        {
                            Header = $"{header}/{misure[im].Label()}",
                            Parent = this,
                            Posizione = posizioneSorgente,
                            Active = misure[im].Active
                        };
                        spectreValuesToReturn.Add(spectreValue);
                        // Inactive measurements still appear as rows but are left out of the
                        // average.
                        if (spectreValue.Active)
                        {
                            validMeasures.Add(spectreValue);
                        }
                    }
                }
                List<double> aggBands = new List<double>();
                foreach(var b in bande)
                {
                    // Only active measurements that have a value for this band are averaged; a
                    // band none of them covers is skipped, so aggBands can have fewer entries than
                    // bande.
                    var vb = validMeasures.Where(v => v?.Values?.ContainsKey(b) == true).Select(v => v.Values[b]);
                    if (vb?.Count() > 0)
                    {
                        aggBands.Add(vb.ToArray().MediadB());
                    }
                }
                // The averages and their bands are written back to the source position even when
                // the aggregate table is not updated.
                AddLivello(posizioneSorgente, tableIndex, aggBands);
                posizioneSorgente.BandeLivelli = bande;
                if (aggiornaAggregate)
                {
                    // Calcolo della media fra le bande calcolare che verranno visualizzate nel secondo plot di posizione sorgente
                    var headerPos = LevelsPlotVM.GetHeader(Partition, tableIndex);
                    // The aggregate row's id is the enum name, and its details hold every row of
                    // the group, active or not.
                    var spectreValueAggregate = new SpectreValue(tableIndex, bande, aggBands.ToArray(), tableIndex.ToString())
                    {
                        Header = $"{header}(avg)/{headerPos}",
                        Details = new RadObservableCollection<SpectreValue>(spectreValuesToReturn)
                    };
                    // Any previous row for this kind is removed, so the new average replaces it.
                    if (TableAggregate.ContainsKey((int)tableIndex))
                    {
                        TableAggregate.Remove((int)tableIndex);
                    }
                    TableAggregate.Add((int)tableIndex, spectreValueAggregate);
                }


            }
        }
        catch (Exception e)
        {
            BaseLogged.log.Error(e);
            // Rethrown so that InitTable's catch logs the error and resets OnRebinding.
            throw;
        }
        BaseLogged.log.Debug("End");
        return spectreValuesToReturn;

    }



    /// <summary>
    /// Only the source, receiving and background kinds write to the position; other kinds leave it
    /// unchanged.
    /// </summary>
    private void AddLivello(SourcePosition posizioneSorgente, LevelsPlotEnum tableIndex, List<double> aggBands)
    {
        switch (tableIndex)
        {
            case LevelsPlotEnum.Sorgente:
                posizioneSorgente.Lemittente = aggBands.ToArray();
                break;
            case LevelsPlotEnum.Ricevente:
                posizioneSorgente.Lricevente = aggBands.ToArray();
                break;
            case LevelsPlotEnum.Fondo:
                posizioneSorgente.Lfondo = aggBands.ToArray();
                break;
        }
    }

    public override void RaiseTableChangedEvent()
    {
        // Polls every 10 ms on a pool thread, with no time limit, until a handler is attached, so
        // an event raised before the plots subscribe is still delivered.
        Task.Run(() =>
        {
            while (TableChanged == null)
            {
                Thread.Sleep(10);
            }
        }).ContinueWith(t =>
        {
            // Handlers run on the UI dispatcher, since they update plots.
            Application.Current.Dispatcher.Invoke(() =>
            {
                TableChanged?.Invoke(this);
            });
        });

        
    }

    /// <summary>
    /// Called by Refresh with the active partition.
    /// </summary>
    public Action<AnalisiVM> RefreshAction { get; set; }

    public delegate void TableChangedEventHandler(object sender);
}
