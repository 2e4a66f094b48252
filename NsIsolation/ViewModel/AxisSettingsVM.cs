/*
 * Holds the editable axis ranges for a chart settings dialog. It covers a levels chart (frequency
 * and dB) and a reverberation chart (frequency, time, absolute dB, relative dB and decay time).
 * The constructor reads limits and band lists once from the main view model's active partition,
 * falling back to fixed values when there is none. It then works on a new AxisSettings instance,
 * so edits stay off the object passed in until GetSettings hands back another new instance. Reset
 * commands put default intervals back, and TextBoxChanged forwards each typed dB endpoint to the
 * settings object together with the allowed range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Data;
using System.Globalization;
using System.Windows.Controls;
using MiriLia.NsUtility;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using Telerik.Windows.Controls;
using System.Drawing;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
  /// <summary>
  /// Dialog view model for axis settings; the parameterless constructor leaves every dependency
  /// unset, so the Default* helpers fall back to their constants.
  /// </summary>
  public class AxisSettingsVM : MiriLia.NsUtility.ViewModelBase
  {
    /// <summary>
    /// Replaced in the constructor by the partition's level bands, or by an empty collection when
    /// no partition is active.
    /// </summary>
    public RadObservableCollection<BandWithName> BandsLevels { get; set; } = new RadObservableCollection<BandWithName>();

    public RadObservableCollection<BandWithName> BandsReverberation { get; set; } = new RadObservableCollection<BandWithName>();

    #region costruttori

    /// <summary>
    /// Null when the parameterless constructor is used, which is why the Default* helpers reach the
    /// partition through null-conditional access.
    /// </summary>
    private IsolationMainVM _mainVM;
    /// <summary>
    /// These six limits are captured once in the constructor, so resets restore the values from
    /// when the dialog opened, even if the partition changes later.
    /// </summary>
    private double _minBandLevels;
    private double _maxBandLevels;
    private double _minRev;
    private double _maxRev;

    private double _minBandRev;
    private double _maxBandRev;

    /// <summary>
    /// Filled once in the constructor from the active partition; it is an empty collection when no
    /// partition is active.
    /// </summary>
    public RadObservableCollection<SpectreValue> MisureVisualizzate { get; set; } = new RadObservableCollection<SpectreValue>();

    private SpectreValue _selectedMisuraVisualizzata;

    public AxisSettingsVM() : base()
    {

    }

    public AxisSettingsVM(IsolationMainVM mainVM, MiriLia.NsModules.Model.AxisSettings axisSettings) : base()
    {
      _mainVM = mainVM;

      // With no active partition the absolute reverberation dB range falls back to 0..100.
      _minRev = mainVM.PartitionAttiva?.GetReverberationMinAmplitude() ?? 0;
      _maxRev = mainVM.PartitionAttiva?.GetReverberationMaxAmplitude() ?? 100;
      
      // With no partition the frequency axes span the whole third-octave band list, from its first
      // band to its last.
      _minBandLevels = mainVM.PartitionAttiva?.GetMinBandLevels() ?? OctaveMeasureDoc.GetThirdBands()[0];
      _maxBandLevels = mainVM.PartitionAttiva?.GetMaxBandLevels() ?? OctaveMeasureDoc.GetThirdBands().Last();

      _minBandRev = mainVM.PartitionAttiva?.GetMinBandReverberation() ?? OctaveMeasureDoc.GetThirdBands()[0];
      _maxBandRev = mainVM.PartitionAttiva?.GetMaxBandReverberation() ?? OctaveMeasureDoc.GetThirdBands().Last();

      BandsLevels = new RadObservableCollection<BandWithName>(mainVM.PartitionAttiva?.GetBandsLevels() ?? Enumerable.Empty<BandWithName>());
      BandsReverberation = new RadObservableCollection<BandWithName>(mainVM.PartitionAttiva?.GetBandsReverberation() ?? Enumerable.Empty<BandWithName>());

      // Keeps the caller's reference as given, while AxisSettings below becomes a new instance
      // built from it, so edits in the dialog go to that new instance.
      OldSettings = axisSettings;

      // This must run after the limit fields are set, because every Default* helper reads them.
      if (axisSettings == null)
        AxisSettings = new MiriLia.NsModules.Model.AxisSettings() 
        { 
          LevelsSettings = new AxisSettingsLevels() 
          { 
            AmpiezzadB = DefaultLevelsAmpiezzadB(), 
            AscissaFrequenza = DefaultLevelsAscissaFrequenza() },
          ReverberationSettings = new AxisSettingsReverberation() 
          { 
            AmpiezzadB = DefaultReverberationAmpiezzadB(), 
            AmpiezzadBRelativa = DefaultReverberationAmpiezzadBRelativa(), 
            AmpiezzaTempo = DefaultReverberationAmpiezzaTempo(), 
            AscissaFrequenza = DefaultReverberationAscissaFrequenza(), 
            AscissaTempo = DefaultReverberationAscissaTempo() } 
        };
      else
        AxisSettings = new MiriLia.NsModules.Model.AxisSettings(axisSettings);

      MisureVisualizzate = new RadObservableCollection<SpectreValue>(_mainVM.PartitionAttiva?.GetMisureVisualizzate() ?? new List<SpectreValue>());
      // FirstOrDefault leaves the selection null when the partition supplies no measurements.
      SelectedMisuraVisualizzata = MisureVisualizzate.FirstOrDefault();
    }
    #endregion

    #region proprietà

    public bool CanAccept
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Re-read on every get: the Telerik Windows8 palette accent colour is copied channel by
    /// channel (alpha, red, green, blue) into a System.Drawing colour.
    /// </summary>
    public System.Drawing.Color BorderBrush
    {
      get
      {
        System.Windows.Media.Color c = Telerik.Windows.Controls.Windows8Palette.Palette.AccentColor;
        return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
      }
    }

    public AxisSettings AxisSettings { get; set; }

    public AxisSettings OldSettings { get; set; }

    public SpectreValue SelectedMisuraVisualizzata
    {
      get
      {
        return _selectedMisuraVisualizzata;
      }
      set
      {
        _selectedMisuraVisualizzata = value;
        OnPropertyChanged("SelectedMisuraVisualizzata");
      }
    }

    #endregion

    #region comandi

    private RelayCommand _okCommand;


    /// <summary>
    /// The command is built on first access and cached, so every binding gets the same instance.
    /// </summary>
    public RelayCommand OkCommand
    {
      get
      {
        if (_okCommand == null)
          _okCommand = new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);

        return _okCommand;
      }
    }

    private void OkCommand_Execute(object obj)
    {
    }

    private bool OkCommand_CanExecute(object obj)
    {
      return true;
    }

    /// <summary>
    /// Returns a new instance built from the edited settings, or an empty AxisSettings when none
    /// exist, so the result is never null.
    /// </summary>
    public AxisSettings GetSettings()
    {
      if (AxisSettings != null)
        return new AxisSettings(AxisSettings);

      return new AxisSettings();
    }

    #endregion

    #region reset origine

    private RelayCommand _resetLevelsAscisseCommand;


    public RelayCommand ResetLevelsAscisseCommand
    {
      get
      {
        if (_resetLevelsAscisseCommand == null)
          _resetLevelsAscisseCommand = new RelayCommand(ResetLevelsAscisseCommand_Execute, ResetLevelsAscisseCommand_CanExecute);

        return _resetLevelsAscisseCommand;
      }
    }

    /// <summary>
    /// Restores only the levels frequency axis; the reset rebuilds the interval from the cached
    /// band limits.
    /// </summary>
    private void ResetLevelsAscisseCommand_Execute(object obj)
    {
      if (AxisSettings != null)
        AxisSettings.LevelsSettings.AscissaFrequenza = DefaultLevelsAscissaFrequenza();
      // Raised even when AxisSettings is null, so bound controls refresh in every case.
      OnPropertyChanged(nameof(AxisSettings));
    }

    private bool ResetLevelsAscisseCommand_CanExecute(object obj)
    {
      return true;
    }

    private RelayCommand _resetLevelsAmpiezzeCommand;


    public RelayCommand ResetLevelsAmpiezzeCommand
    {
      get
      {
        if (_resetLevelsAmpiezzeCommand == null)
          _resetLevelsAmpiezzeCommand = new RelayCommand(ResetLevelsAmpiezzeCommand_Execute, ResetLevelsAmpiezzeCommand_CanExecute);

        return _resetLevelsAmpiezzeCommand;
      }
    }

    private void ResetLevelsAmpiezzeCommand_Execute(object obj)
    {
      if (AxisSettings != null)
        AxisSettings.LevelsSettings.AmpiezzadB = DefaultLevelsAmpiezzadB();
      OnPropertyChanged(nameof(AxisSettings));
    }

    private bool ResetLevelsAmpiezzeCommand_CanExecute(object obj)
    {
      return true;
    }

    private RelayCommand _resetReverberationAscisseCommand;


    public RelayCommand ResetReverberationAscisseCommand
    {
      get
      {
        if (_resetReverberationAscisseCommand == null)
          _resetReverberationAscisseCommand = new RelayCommand(ResetReverberationAscisseCommand_Execute, ResetReverberationAscisseCommand_CanExecute);

        return _resetReverberationAscisseCommand;
      }
    }

    /// <summary>
    /// A reverberation abscissa reset covers both the frequency axis and the time axis.
    /// </summary>
    private void ResetReverberationAscisseCommand_Execute(object obj)
    {
      if (AxisSettings != null)
      {
        AxisSettings.ReverberationSettings.AscissaFrequenza = DefaultReverberationAscissaFrequenza();
        AxisSettings.ReverberationSettings.AscissaTempo = DefaultReverberationAscissaTempo();
      }
      OnPropertyChanged(nameof(AxisSettings));
    }

    private bool ResetReverberationAscisseCommand_CanExecute(object obj)
    {
      return true;
    }

    private RelayCommand _resetReverberationAmpiezzeCommand;

    public RelayCommand ResetReverberationAmpiezzeCommand
    {
      get
      {
        if (_resetReverberationAmpiezzeCommand == null)
          _resetReverberationAmpiezzeCommand = new RelayCommand(ResetReverberationAmpiezzeCommand_Execute, ResetReverberationAmpiezzeCommand_CanExecute);

        return _resetReverberationAmpiezzeCommand;
      }
    }

    /// <summary>
    /// Resets all three reverberation amplitude intervals: absolute dB, relative dB and decay time.
    /// </summary>
    private void ResetReverberationAmpiezzeCommand_Execute(object obj)
    {
      if (AxisSettings != null)
      {
        AxisSettings.ReverberationSettings.AmpiezzadB = DefaultReverberationAmpiezzadB();
        AxisSettings.ReverberationSettings.AmpiezzadBRelativa = DefaultReverberationAmpiezzadBRelativa();
        AxisSettings.ReverberationSettings.AmpiezzaTempo = DefaultReverberationAmpiezzaTempo();
      }
      OnPropertyChanged(nameof(AxisSettings));
    }

    private bool ResetReverberationAmpiezzeCommand_CanExecute(object obj)
    {
      return true;
    }

    #endregion

    #region relazione tra valori 

    private RelayCommand _textBoxChanged;


    public RelayCommand TextBoxChanged
    {
      get
      {
        if (_textBoxChanged == null)
          _textBoxChanged = new RelayCommand(TextBoxChanged_Execute, TextBoxChanged_CanExecute);

        return _textBoxChanged;
      }
    }

    /// <summary>
    /// The command parameter must be RoutedEventArgs from a TextBox; the box's Name picks which
    /// endpoint changed, and any other name, a null parameter or null settings leaves everything
    /// unchanged.
    /// </summary>
    private void TextBoxChanged_Execute(object obj)
    {
      RoutedEventArgs args = obj as RoutedEventArgs;
      if (args == null)
        return;

      if (AxisSettings == null)
        return;

      TextBox textBox = args.OriginalSource as TextBox;

      if (textBox == null)
        return;

      double valore;

      // Parsing uses the invariant culture, so "12.5" is read as 12.5, while "12,5" either fails
      // (the edit is ignored) or is not read as 12.5.
      if (textBox.Name == "AmpiezzadBStart")
        if (double.TryParse(textBox.Text, CultureInfo.InvariantCulture, out valore))
          AxisSettings.ReverberationSettings.OnAmpiezzadbChanged(new Intervallo<double>() { Start = valore, End = AxisSettings.ReverberationSettings.AmpiezzadB.End }, new Intervallo<double>() { Start = _minRev, End = _maxRev });
      // The typed value replaces only one endpoint; the other is taken from the current interval,
      // and the absolute range passes the cached _minRev.._maxRev as its limits.
      if (textBox.Name == "AmpiezzadBEnd")
        if (double.TryParse(textBox.Text, CultureInfo.InvariantCulture, out valore))
          AxisSettings.ReverberationSettings.OnAmpiezzadbChanged(new Intervallo<double>() { Start = AxisSettings.ReverberationSettings.AmpiezzadB.Start, End = valore }, new Intervallo<double>() { Start = _minRev, End = _maxRev });
      // The relative dB range is checked against the default relative range, from 0 down to
      // min minus max.
      if (textBox.Name == "AmpiezzadBRelativaStart")
        if (double.TryParse(textBox.Text, CultureInfo.InvariantCulture, out valore))
          AxisSettings.ReverberationSettings.OnAmpiezzadbRelativaChanged(new Intervallo<double>() { Start = valore, End = AxisSettings.ReverberationSettings.AmpiezzadBRelativa.End }, DefaultReverberationAmpiezzadBRelativa());
      if (textBox.Name == "AmpiezzadBRelativaEnd")
        if (double.TryParse(textBox.Text, CultureInfo.InvariantCulture, out valore))
          AxisSettings.ReverberationSettings.OnAmpiezzadbRelativaChanged(new Intervallo<double>() { Start = AxisSettings.ReverberationSettings.AmpiezzadBRelativa.Start, End = valore }, DefaultReverberationAmpiezzadBRelativa());
    }

    private bool TextBoxChanged_CanExecute(object obj)
    {
      return true;
    }

    #endregion

    #region default

    /// <summary>
    /// Built from the band limits cached in the constructor, not from a fresh query of the
    /// partition.
    /// </summary>
    private Intervallo<double> DefaultLevelsAscissaFrequenza()
    {
      return new Intervallo<double>()
      {
        Start = _minBandLevels,
        End = _maxBandLevels
      };
    }

    /// <summary>
    /// Widens the data range by 5% on each side: a minimum of 40 and a maximum of 80 give 38..84.
    /// With no partition the product is null and the interval becomes 0..100.
    /// </summary>
    private Intervallo<double> DefaultLevelsAmpiezzadB() => new Intervallo<double>()
    {
      Start = _mainVM?.PartitionAttiva?.GetLevelsMinAmplitude() * 0.95 ?? 0,
      End = _mainVM?.PartitionAttiva?.GetLevelsMaxAmplitude() * 1.05 ?? 100
    };

    private Intervallo<double> DefaultReverberationAscissaFrequenza()
    {
      return new Intervallo<double>()
      {
        Start = _minBandRev,
        End = _maxBandRev
      };
    }

    /// <summary>
    /// Unlike the frequency defaults, this queries the partition again on each call; without one it
    /// uses 0..1000.
    /// </summary>
    private Intervallo<double> DefaultReverberationAscissaTempo() => new Intervallo<double>()
    {
      Start = _mainVM?.PartitionAttiva?.GetMinTime() ?? 0,
      End = _mainVM?.PartitionAttiva?.GetMaxTime() ?? 1000
    };

    private Intervallo<double> DefaultReverberationAmpiezzadB() => new Intervallo<double>()
    {
      Start = _minRev,
      End = _maxRev
    };

    /// <summary>
    /// With _minRev 20 and _maxRev 80 this gives 0..-60, so the relative interval runs downward
    /// from zero.
    /// </summary>
    private Intervallo<double> DefaultReverberationAmpiezzadBRelativa() => new Intervallo<double>()
    {
      Start = 0,
      End = _minRev - _maxRev
    };

    /// <summary>
    /// Decay-time defaults are also queried afresh each call, falling back to 0..1000.
    /// </summary>
    private Intervallo<double> DefaultReverberationAmpiezzaTempo() => new Intervallo<double>()
    {
      Start = _mainVM?.PartitionAttiva?.GetMinDecayTime() ?? 0,
      End = _mainVM?.PartitionAttiva?.GetMaxDecayTime() ?? 1000
    };

    #endregion
  }

  /// <summary>
  /// Pairs a band frequency with its display text for list controls.
  /// </summary>
  public class BandWithName
  {
    public BandWithName(double band)
    {
      Band = band;
      // The text is built once from the band's current-culture string, so later changes to Band do
      // not update Display.
      Display = Facility.GetKilo(band.ToString(), "Hz");
    }

    public string Display { get; set; }

    public double Band { get; set; }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// True for the same reference or for any BandWithName with an equal Band; a null or a
    /// different type gives a null Band, so the comparison is false.
    /// </summary>
    public override bool Equals(Object obj)
    {
      if (base.Equals(obj))
        return true;
      return (obj as BandWithName)?.Band == Band;
    }
  }
}
