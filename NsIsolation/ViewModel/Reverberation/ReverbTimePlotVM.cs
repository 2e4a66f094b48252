/*
 * Drives a reverberation-time plot. For the current dynamic sector it draws the decay curve and
 * decay line of the selected measurement and band, using either the spectral decay data or the
 * Schroeder (impulse) data. The paired ReverbTableVM holds the decay data and selections. Plot is
 * assigned from outside and does the drawing. DinamicaChanged waits in the background until both
 * are set, then redraws on the UI thread. Commands push the plot interval into the table, reset
 * decay intervals and open multi-decay windows. Per-sector, per-measurement cursor positions are
 * remembered in LastDinamicaPosition.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsModules.ViewModel.NsReportVM;
using MiriLia.NsUtility;
using Nito.AsyncEx;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;

public class ReverbTimePlotVM : SpectralVMBase
{
    /// <summary>
    /// Remembered left/right cursor positions, keyed first by dynamic sector and then by
    /// measurement name. When filled from a decay interval, the values are OLE Automation dates
    /// (ToOADate). SetLastDinamicaPosition treats a negative right as not stored.
    /// </summary>
    public Dictionary<SettoriDecadimento, Dictionary<string, (double Left, double Right)>> LastDinamicaPosition { get; set; } = [];
    const string SCHROEDER_ID = "SCHROEDER";
    IsolationMainVM _mainVM;
    bool _showSchroeder;
    /// <summary>
    /// Holds only the enum values that carry a DescriptionAttribute. SelectedDynamicMax falls back
    /// to element 0, so it relies on at least one entry.
    /// </summary>
    public List<AlgoritmoIdentificazioneDinamicaMassimaView> AlgoritmiIdentificazioneDinamicaMax { get; set; } = [];
    private bool _showDifferentialTicks = true;

    public ReverbTimePlotVM(IsolationMainVM mainVM, ReverbTableVM table) : base(mainVM)
    {
        this.Bands = new(OctaveMeasureDoc.GetThirdBands());
        _mainVM = mainVM;
        Table = table;

        // The description text is used as a resource key for Utility.LoadString, not shown
        // directly. Enum values without a description are left out of the list.
        foreach (AlgoritmoIdentificazioneDinamicaMassima algorithm in ((AlgoritmoIdentificazioneDinamicaMassima[])Enum.GetValues(typeof(AlgoritmoIdentificazioneDinamicaMassima))).ToList())
        {
            string? enumValue = algorithm.GetAttributeOfType<DescriptionAttribute>()?.Description;
            if (enumValue != null)
            {
                string value = Utility.LoadString(enumValue);
                AlgoritmiIdentificazioneDinamicaMax.Add(new(key: algorithm, value));
            }
        }
    }

    /// <summary>
    /// Empty unless an active table exists and its BandSelected indexes into its Bands. Otherwise
    /// it joins the localized band header, the selected measurement name and the dynamic with " -
    /// ".
    /// </summary>
    public string Header
    {
        get
        {
            string header = string.Empty;
            if (_mainVM?.AnalisiAttiva?.Reverberation?.TableActive != null)
            {
                int index = _mainVM.AnalisiAttiva.Reverberation.TableActive.BandSelected;
                double[] bands = _mainVM.AnalisiAttiva.Reverberation.TableActive.Bands;

                if (0 <= index && index < bands.Length)
                {
                    header = string.Format(Utility.LoadString("ReverberationDecayPlotHeader"), bands[index]) + " - " + _mainVM.AnalisiAttiva.Reverberation.TableActive.DetailSelected?.MisuraName + $" - {_mainVM.AnalisiAttiva.Reverberation.TableActive.Dinamica}";
                }
            }
            return header;
        }
    }

    public IPlotterReverberationTime Plot { get; set; }

    public ReverbTableVM Table { get; set; }

    public bool ShowSchroeder
    {
        get => _showSchroeder;
        // Acts only on a real change. It notifies, redraws with the impulse or spectral data
        // chosen by the new value, and only then re-applies the table's detail selection.
        set
        {
            if (_showSchroeder != value)
            {
                _showSchroeder = value;
                OnPropertyChanged(nameof(ShowSchroeder));
                this.DrawReverberation();
                Table.SetDetailSelected();
            }
        }
    }
    public double DecayStart { get; set; }

    public bool ShowDifferentialTicks
    {
        get => _showDifferentialTicks;
        // Unlike ShowSchroeder, this notifies and forwards to the plot even when the value is
        // unchanged. If Plot is still null, the value is only stored.
        set
        {
            _showDifferentialTicks = value;
            OnPropertyChanged(nameof(ShowDifferentialTicks));
            Plot?.ShowDifferentialTicks(_showDifferentialTicks);  
        }
    }

    public AlgoritmoIdentificazioneDinamicaMassimaView? SelectedDynamicMax
    {
        // Reads the choice from the global configuration rather than a field, so changes made
        // elsewhere in the settings show up here.
        get => AlgoritmiIdentificazioneDinamicaMax.FirstOrDefault(a => a.Key == Configurator.Instance.MainSettings2.ReverberationSettings.IdentificazioneDinamicaMax) ?? AlgoritmiIdentificazioneDinamicaMax[0];
        set
        {
            // Dereferences value.Key, so null must not be assigned. The configuration is written
            // and saved only when the key differs.
            if (Configurator.Instance.MainSettings2.ReverberationSettings.IdentificazioneDinamicaMax != value.Key)
            {
                Configurator.Instance.MainSettings2.ReverberationSettings.IdentificazioneDinamicaMax = value.Key;
                OnPropertyChanged(nameof(SelectedDynamicMax));
                Configurator.Instance.Save();
            }
        }
    }

    /// <summary>
    /// Returns at once. A pool thread polls every 10 ms until both Plot and Table are set. The
    /// continuation re-checks them and the band range, optionally clears remembered positions, and
    /// then draws through Dispatcher.Invoke because the plot belongs to the UI thread.
    /// </summary>
    public void DinamicaChanged(bool refreshTable = true, bool resetPlotPositions = false)
    {
        Task.Run(() =>
        {
            while (Plot == null || Table == null)
            {
                Thread.Sleep(10);
            }

        }).ContinueWith((t) => 
            {
                if (Plot != null && Table != null && 0 <= Table.BandSelected && Table.BandSelected < Bands.Count)
                {
                    if (resetPlotPositions)
                    {
                        LastDinamicaPosition.Clear();
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DrawReverberation(refreshTable);
                    });
                }
            });
    }

    RelayCommand? _confirmReverberationTimeCommand;
    public RelayCommand ConfirmReverberationTimeCommand
    {
        get
        {
            _confirmReverberationTimeCommand ??= new RelayCommand(ConfirmReverberationTimeCommand_Execute, ConfirmReverberationTimeCommand_CanExecute);
            return _confirmReverberationTimeCommand;
        }
    }

    /// <summary>
    /// Sends the interval currently marked on the plot to the table, tagged with whether Schroeder
    /// data is shown.
    /// </summary>
    void ConfirmReverberationTimeCommand_Execute(object obj)
    {
        if (Plot != null)
        {
            Table.SetReverberationTime(Plot.ReverberationInterval, _showSchroeder, true);
        }
    }

    bool ConfirmReverberationTimeCommand_CanExecute(object obj)
    {

        return true;
    }

    RelayCommand? _resetReverberationCommand;
    public RelayCommand ResetReverberationCommand
    {
        get
        {
            _resetReverberationCommand ??= new RelayCommand(ResetReverberationCommand_Execute, ResetReverberationCommand_CanExecute);

            return _resetReverberationCommand;
        }
    }

    /// <summary>
    /// An int argument of 0 means reset false, and any other int means true. A non-int argument
    /// (including null) means true. The decay type follows ShowSchroeder. The wait cursor is
    /// restored only if the earlier state was obtained.
    /// </summary>
    void ResetReverberationCommand_Execute(object obj)
    {
        bool? oldWait = this.MainVM?.ComandiGrafici.WaitCursor(true);
        try
        {
            bool reset = true;
            if (obj is int resetInt)
            {
                reset = resetInt != 0;
            }

            Table.InitDecayIntervals(ShowSchroeder ? DecayType.Impulse : DecayType.Spectral, reset);
        }
        catch (Exception e)
        {
            log.Error(e);
        }
        finally { if(oldWait != null) this.MainVM?.ComandiGrafici.WaitCursor(oldWait);  } 
    }

    bool ResetReverberationCommand_CanExecute(object obj)
    {
        return true;
    }

    /// <summary>
    /// A -1 for right or left means not given. An empty name falls back to the selected
    /// measurement. Nothing is stored when the band index is out of range or no name is found, but
    /// the pair is still returned as computed.
    /// </summary>
    public (double Left, double Right) SetLastDinamicaPosition(SettoriDecadimento dinamica, string name, Decadimento decadimento = null, IntervalloDateTime decay = null, double right = -1, double left = -1)
    {
        var pair = (left, right);

        if (string.IsNullOrEmpty(name))
        {
            name = Table.DetailSelected?.MisuraName;
        }

        if (0 <= Table.BandSelected && Table.BandSelected < Table.Bands.Length && !string.IsNullOrEmpty(name))
        {
            // Missing sides are filled only when both decadimento and decay are given. Right takes
            // the stored right if present and non-negative, otherwise decay.End. Left takes the
            // stored left if present, otherwise decay.Start.
            if (decadimento != null && decay != null && (right == -1 || left == -1)) {
                if (right == -1)
                {
                    pair.right = LastDinamicaPosition.GetValueOrDefault(dinamica)?.ContainsKey(name) is true && LastDinamicaPosition[dinamica][name].Right >= 0 ? LastDinamicaPosition[dinamica][name].Right : decay.End.ToOADate();
                }

                if (left == -1)
                {
                    pair.left = LastDinamicaPosition.GetValueOrDefault(dinamica)?.ContainsKey(name) is true ? LastDinamicaPosition[dinamica][name].Left : decay.Start.ToOADate();
                }
            }


            if (!LastDinamicaPosition.ContainsKey(dinamica))
            {
                LastDinamicaPosition.Add(dinamica, []);
            }

            if (!LastDinamicaPosition[dinamica].ContainsKey(name))
            {
                LastDinamicaPosition[dinamica].Add(name, (0, 0));
            }

            // Keeps left from passing right. Example: (left 10, right 5) becomes (5, 5). With
            // right -1 and left 3 no clamp occurs, because right is negative.
            if (pair.left >= pair.right && pair.right >= 0) pair.left = pair.right;
            LastDinamicaPosition[dinamica][name] = pair;
        }

        return pair;
    }

    /// <summary>
    /// Factory assigned from outside. It receives this view model, the active analysis and the
    /// selected detail, and may return null, in which case nothing is tracked.
    /// </summary>
    public Func<ReverbTimePlotVM, IAnalisiAttiva, DinamicaSpectreValue, ReverbMultiDecayVM> OpenMultiDecayWindow { get; set; }

    RelayCommand? _multiDecayCommand;
    /// <summary>
    /// Open multi-decay view models keyed by ReverbMultiDecayVM.GetId. A key stays here until
    /// CloseMultiDecay removes it, which blocks a second window for the same analysis and
    /// measurement.
    /// </summary>
    Dictionary<string, ReverbMultiDecayVM> _multiDecayVMs = [];

    public RelayCommand MultiDecayCommand
    {
        get
        {
            _multiDecayCommand ??= new RelayCommand(MultiDecayCommand_Execute, MultiDecayCommand_CanExecute);
            return _multiDecayCommand;
        }
    }

    void MultiDecayCommand_Execute(object obj)
    {
        log.Debug("Begin");
        bool? oldWait = _mainVM.ComandiGrafici.WaitCursor(true);
        try
        {
            // Repeats the CanExecute duplicate-id check so a direct Execute call cannot open a
            // second window.
            if(Table.DetailSelected != null && _mainVM.AnalisiAttiva != null && !_multiDecayVMs.ContainsKey(ReverbMultiDecayVM.GetId(_mainVM.AnalisiAttiva, Table.DetailSelected)))
            {
                ReverbMultiDecayVM vm = OpenMultiDecayWindow?.Invoke(this, _mainVM.AnalisiAttiva, Table.DetailSelected);
                if(vm != null)
                {
                    _multiDecayVMs.Add(ReverbMultiDecayVM.GetId(_mainVM.AnalisiAttiva, Table.DetailSelected), vm);
                }
            }
        }
        catch (Exception e)
        {
            log.Error(e);
        }
        finally { _mainVM.ComandiGrafici.WaitCursor(oldWait); }
        log.Debug("End");
    }

    /// <summary>
    /// Enabled only with a selected detail and an active analysis, with no window already open for
    /// that id, and while the analysis shows the Reverberation internal tab.
    /// </summary>
    bool MultiDecayCommand_CanExecute(object obj)
    {

        return (Table.DetailSelected != null
                && _mainVM.AnalisiAttiva != null 
                && !_multiDecayVMs.ContainsKey(ReverbMultiDecayVM.GetId(_mainVM.AnalisiAttiva, Table.DetailSelected))
                && _mainVM.AnalisiAttiva.InternalTab == LevelsInternalTab.Reverberation);
    }

    /// <summary>
    /// Lets a closing window release its id so MultiDecayCommand can open it again. Null or unknown
    /// ids are ignored.
    /// </summary>
    public void CloseMultiDecay(ReverbMultiDecayVM rmd)
    {
        if (rmd != null && _multiDecayVMs.ContainsKey(rmd.Id)) {
            _multiDecayVMs.Remove(rmd.Id);
        }
    }

    public void AdjustDecayEdges()
    {
        if (Table.DetailSelectedIndex >= 0 && Table.BandSelected >= 0)
        {
            string? misuraId = Table.MainVM.AnalisiAttiva?.PosizioneSorgente?.Misure[3].Misure[Table.DetailSelectedIndex].Id;
            double band = Table.Bands[Table.BandSelected];
            if (misuraId != null)
            {
                if (Table.MainVM.AnalisiAttiva?.PosizioneSorgente != null)
                {
                    if (Table.MainVM.AnalisiAttiva.PosizioneSorgente.Misure[3].DecadimentiSource.ContainsKey(misuraId) && Table.MainVM.AnalisiAttiva.PosizioneSorgente.Misure[3].DecadimentiSource[misuraId].ContainsKey(band))
                    {
                    }
                }
            }
        }
    }

    void DrawReverberation(bool refreshTable = true)
    {
        // Needs Plot, Table and an active analysis. The Schroeder flag selects between
        // ImpulseRiverberi and Riverberi, and the table is refreshed after drawing only when
        // asked.
        if (this.Plot != null && Table != null && this._mainVM.AnalisiAttiva != null)
        {
            if (_showSchroeder)
            {
                Task.WhenAll(Table.BackwardIntegrationTasks);
            }
            this.Plot.ShowReverberation(_showSchroeder, null);
            DrawReverberationDetail(_showSchroeder ? Table.ImpulseRiverberi : Table.Riverberi , refreshTable);
            if (refreshTable)
                Table.RefreshTable(_mainVM?.AnalisiAttiva?.PosizioneSorgente, ShowSchroeder);
        }
    }

    void DrawRiveberoMedio()
    {
        if (this.Plot != null && Table.RiverberoMedio.ContainsKey(Table.Dinamica))
        {
            this.Plot.RefreshTimeHistory(Table.Dinamica.ToString(), Table.RiverberoMedio[Table.Dinamica], UnitàDiMisura.dB);
            this.Plot.DrawDecayLine(Table.DecadimentiMediPerDinamica[Table.Dinamica][Table.BandSelected], Table.Dinamica, true, true);
            Table.SetReverberationTime(ShowSchroeder, false);
        }
    }

    void DrawReverberationDetail(Dictionary<SettoriDecadimento, List<TimeHistory>> riverberi, bool refreshTable=true)
    {
        // Draws only when the current dynamic exists in the given set and a detail is selected.
        // The time history is matched by measurement name, and if none matches nothing is drawn.
        if (this.Plot != null && riverberi.ContainsKey(Table.Dinamica) && Table.DetailSelected != null)
        {
            string name = Table.DetailSelected.MisuraName;
            TimeHistory? thRev = riverberi[Table.Dinamica].FirstOrDefault(r => r.Name == name);
            if (thRev != null)
            {
                this.Plot.RefreshTimeHistory(Table.Dinamica.ToString(), thRev, UnitàDiMisura.dB);

                // Decay dictionaries key attached measurements with an "_attach" suffix, so the
                // name used for the time-history lookup and the one used for decays can differ.
                if (Table.DetailSelected.Value.FromAttachment)
                {
                    name = name + "_attach";
                }

                var decadimentiDic = ShowSchroeder ? Table.DecadimentiImpulsePerDinamicaPerMisura : Table.DecadimentiPerDinamicaPerMisura;
                // Uses the indexer, so the dynamic and name entries must already exist in the
                // chosen dictionary.
                var decadimenti = decadimentiDic[Table.Dinamica][name];

                // When the band index is negative or beyond the measurement's decay list, null is
                // passed on to DrawDecayLine.
                Decadimento decadimento = Table.BandSelected >= 0 && decadimenti.Count > Table.BandSelected ? decadimenti[Table.BandSelected] : null;

                Plot.DrawDecayLine(decadimento, Table.Dinamica, true, refreshTable);
            }
        }       
    }

    /// <summary>
    /// Always sets Valori.Start to the line's Y at startDecay, whatever the band. The line itself
    /// is replaced only for a valid band index whose band key already exists, so no new band entry
    /// is added.
    /// </summary>
    public void SetDecayLine(Decadimento decadimento, RettaDiDecadimento decayLine, int bandIndex, double startDecay)
    {
        decadimento.Valori.Start = decayLine.Y(startDecay);
        if (0 <= bandIndex && bandIndex < Table.Bands.Length)
        {
            double band = Table.Bands[bandIndex];

            if (decadimento.DecayLine.ContainsKey(band))
            {
                decadimento.DecayLine[band] = decayLine;
            }
        }

    }

}

/// <summary>
/// Pairs an algorithm enum value with its localized text. The constructor builds these for
/// AlgoritmiIdentificazioneDinamicaMax.
/// </summary>
public class AlgoritmoIdentificazioneDinamicaMassimaView(AlgoritmoIdentificazioneDinamicaMassima key, string value)
{
    public string Value { get; set; } = value;
    public AlgoritmoIdentificazioneDinamicaMassima Key { get; set; } = key;
}
