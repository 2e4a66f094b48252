/*
 * Abstract base for partition table view models, storing a base table and aggregate rows keyed by
 * integer alongside per-band visibility flags and a band index window. Assigning TableBase first
 * calls the overridable RaiseTableChangedEvent hook, then raises property change.
 * SetColumnsVisibility takes the band list from the first aggregate row, while the protected
 * helpers pull the first row of a TimeHistory, either whole, converted to third octaves, or
 * shifted by FirstBandIndex.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.Model.Calculators;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
  public abstract class BaseTableVM : MainVMPartBase
  {
    #region ctor

    public BaseTableVM(IsolationMainVM mainVM, BuildingPartition bp) : base(mainVM)
    {
      Partition = bp;
    }

    #endregion

    #region Operation

    private RadObservableCollection<SpectreValue> _tableBase = new RadObservableCollection<SpectreValue>();

    private Dictionary<int, SpectreValue> _tableAggregate = new Dictionary<int, SpectreValue>();

    private Dictionary<int, SpectreValue> _tableAggregateTemp = new Dictionary<int, SpectreValue>();

    private RadObservableCollection<bool> _bandsVisibility = new RadObservableCollection<bool>();

    private int _firstBandIndex;

    #endregion

    #region Property

    public BuildingPartition Partition { get; set; }

    public RadObservableCollection<SpectreValue> TableBase
    {
      get
      {
        return _tableBase;
      }
      set
      {
        _tableBase = value;
        RaiseTableChangedEvent();
        OnPropertyChanged("TableBase");
      }
    }

    public Dictionary<int, SpectreValue> TableAggregate
    {
      get
      {
        return _tableAggregate;
      }
      set
      {
        _tableAggregate = value;
        OnPropertyChanged("TableAggregate");
      }
    }

    /// <summary>
    /// Builds a new collection on every get, sorted by key, so callers get a snapshot and not a
    /// live view of TableAggregate.
    /// </summary>
    public RadObservableCollection<SpectreValue> TableAggregateValues
    {
      get
      {
        return new RadObservableCollection<SpectreValue>(TableAggregate.OrderBy(kvp => kvp.Key).ToDictionary(kvp => kvp.Key, kvp => kvp.Value).Values);
      }
    }

    public Dictionary<int, SpectreValue> TableAggregateTemp
    {
      get
      {
        return _tableAggregateTemp;
      }
      set
      {
        _tableAggregateTemp = value;
        OnPropertyChanged("TableAggregateTemp");
      }
    }

    public RadObservableCollection<bool> BandsVisibility
    {
      get
      {
        return _bandsVisibility;
      }
      set
      {
        _bandsVisibility = value;
        OnPropertyChanged("BandsVisibility");
      }
    }

    public double FirstBand { get; set; }

    public int FirstBandIndex
    {
      get
      {
        return _firstBandIndex;
      }
      set
      {
        // The change check runs before clamping: with the index at 0, setting -3 still raises a
        // change while the stored value stays 0.
        if (_firstBandIndex != value)
        {
          _firstBandIndex = value > 0 ? value : 0;
          OnPropertyChanged("FirstBandIndex");
        }
      }
    }

    public int LastBandIndex { get; set; }

    public double LastBand { get; set; }

    #endregion

    #region funzioni

    public virtual void RaiseTableChangedEvent()
    {

    }

    /// <summary>
    /// evidenzia le colonne evidenziate
    /// </summary>
    public virtual void SetColumnsVisibility(Intervallo<double> frequenze)
    {
      // With no aggregate rows this does nothing, so the earlier visibility flags stay in place.
      if (TableAggregate.Count > 0)
      {
        List<bool> columns = new List<bool>();
        double[] bands = TableAggregate.First().Value.Bands;
        for (int i = 0; i < bands.Length; i++)
          columns.Add(frequenze.Start <= bands[i] && bands[i] <= frequenze.End);
        BandsVisibility = new RadObservableCollection<bool>(columns);
      }
    }

    /// <summary>
    /// Restituisce il vettore delle attenuazioni nelle bande 1/3 di oct
    /// </summary>
    protected double[] GetThirdOctaveValues(OctaveMeasureDoc omd, TimeHistory th, double[] bands)
    {
      double[] traspiml = new double[0];

      // A null document, a null history or an empty history returns an empty array.
      if (omd != null && th?.Count > 0)
      {
        traspiml = th.Values[0].ToArray();
        // Octave data is converted to third-octave bands only when more bands are requested than
        // the document holds; otherwise the first row is returned as it is.
        if (!omd.Third && bands.Length > omd.bands.Count)
        {
          traspiml = th.ToOctaveThird(omd.bands.ToArray(), OctaveMeasureDoc.GetThirdBands())[0];
        }
      }
      return traspiml;
    }

    protected double[] GetBandsValues(OctaveMeasureDoc omd, TimeHistory th, double[] bands)
    {
      // Starts as zeros, so any band whose shifted index falls past the source row stays 0.
      double[] traspiml = new double[bands.Length];

      if (omd != null && th?.Count > 0)
      {
        for (int i = 0; i < bands.Length; i++)
        {
          // With FirstBandIndex 2, three bands and a row of 4 values, the result is row[2],
          // row[3], 0.
          if (i + FirstBandIndex < th.Values[0].Length)
            traspiml[i] = th.Values[0][i + FirstBandIndex];
        }
      }

      return traspiml;
    }

    #endregion
  }
}
