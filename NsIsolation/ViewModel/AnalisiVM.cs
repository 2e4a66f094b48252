/*
 * View model for one analysis of a building partition seen from one source position. It owns three
 * child view models for levels, reverberation and indexes, all built from the same partition.
 * Changing the internal tab or the source position passes the new context to the main view model's
 * cursor tab. Changing the position also reloads the levels and reverberation tables under a wait
 * cursor. The other methods read those tables to give plot axes their amplitude, band and time
 * limits, using third-octave bands when a table has none. Axis editing and closing are handed to
 * callbacks the owner assigns.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ExtensionsEngineering;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.DB;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Indexes;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility.Extensions.MathNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class AnalisiVM : MainVMPartBase, IAnalisiAttiva
    {
        private LevelsInternalTab _internalTab;
        private SourcePosition _posizioneSorgente;
        private RelayCommand _axisScaleSettingsCommand;
        private bool _simplifyView = true;

        #region ctor
        /// <summary>
        /// The child view models are created before PosizioneSorgente is assigned, because its
        /// setter reads Reverberation.Table and Levels.Table, and Reverberation is dereferenced
        /// without a null check. The partition's normativa is set from the current project's
        /// building, which may pass a null name.
        /// </summary>
        public AnalisiVM(IsolationMainVM mainVM, BuildingPartition bp, SourcePosition sp, string id) : base(mainVM)
        {
            Levels = new LevelsAnalisiVM(mainVM, bp);
            Reverberation = new ReverbAnalisiVM(mainVM, bp);
            Indexes = new IndexesVM(mainVM, bp);

            bp.InitNormativa(mainVM.ProjectVM.CurrentProject?.Building?.NormativaMisuraName, Configurator.Instance.MainSettings2.NormativeBuilding);

            Partition = bp;
            // With a null sp the setter is not run, so no tables are loaded, no cursor context is
            // switched and nothing is selected in the project.
            if (sp != null)
            {
                PosizioneSorgente = sp;
            }

            this.Id = id;
        }

        #region IAnalisiAttiva interface
        public string Id { get; set; }
        public string BuildingElementId { get { return Partition.Id; } }
        #endregion
        public LevelsAnalisiVM Levels { get; set; }
        public ReverbAnalisiVM Reverberation { get; set; }
        public IndexesVM Indexes { get; set; }
        public BuildingPartition Partition { get; set; }
        public LevelsInternalTab InternalTab
        {
            get { return _internalTab; }
            // HelpDetail and IsInternalTabIndexes both depend on the tab, so they are notified
            // too. The cursor context is switched only when there is both an active partition and
            // a source position.
            set
            {
                _internalTab = value;
                OnPropertyChanged("InternalTab");
                OnPropertyChanged(nameof(IsInternalTabIndexes));

                OnPropertyChanged("HelpDetail");

                if (MainVM?.PartitionAttiva?.Partition != null && PosizioneSorgente != null)
                {
                    MainVM.IsolationCursoriTab?.SwitchContext(MainVM.PartitionAttiva.Partition.Id, PosizioneSorgente.Id, InternalTab);
                }
            }
        }

        public bool IsInternalTabIndexes { get { return InternalTab == LevelsInternalTab.Indexes; } }

        public SourcePosition PosizioneSorgente
        {
            get { return _posizioneSorgente; }
            set
            {
                // A position whose Id is "0" is ignored completely, so the field, the tables and
                // the selection stay as they were. Null is accepted and clears the position.
                if (value == null || value.Id != "0")
                {
                    // This must run before the field is overwritten, so the table is cached under
                    // the outgoing position. On the first assignment that position is null.
                    Reverberation.Table?.SaveTableInCache(_posizioneSorgente);

                    _posizioneSorgente = value;

                    // Whatever WaitCursor(true) returns is passed back in the finally block, so
                    // the cursor is reset even if table initialisation throws.
                    bool? wait = MainVM.ComandiGrafici.WaitCursor(true);
                    try
                    {
                        // The cursor tab follows the new position only if it belongs to the active
                        // partition's Posizioni.
                        if (MainVM?.PartitionAttiva?.Partition != null && value != null && MainVM.PartitionAttiva.Partition.Posizioni.Any(ps => ps.Id == value.Id))
                        {
                            MainVM.IsolationCursoriTab?.SwitchContext(MainVM.PartitionAttiva.Partition.Id, value.Id, InternalTab);
                        }

                        // On the indexes tab the levels and reverberation tables are not reloaded
                        // for the new position.
                        if (InternalTab != LevelsInternalTab.Indexes)
                        {
                            Levels.Table.InitTable(PosizioneSorgente, true);
                            Reverberation.Table?.InitTable(PosizioneSorgente, false, true);
                        }
                    }
                    finally
                    {
                        MainVM.ComandiGrafici.WaitCursor(wait);
                    }

                    OnPropertyChanged("PosizioneSorgente");

                    // After the change notification, the new position becomes the project's
                    // selected element.
                    if (MainVM != null)
                        MainVM.ProjectVM.SetSelectedElement(PosizioneSorgente, true);
                }
            }
        }

        public bool SimplifyView
        {
            get { return _simplifyView; }
            // The default is true. Each change rebuilds the reverberation table's bands and tells
            // the decay plot to refresh its dinamica.
            set
            {
                _simplifyView = value;
                OnPropertyChanged("SimplifyView");
                Reverberation.Table.SetBands(_simplifyView);
                Reverberation.DecayPlot.DinamicaChanged();
            }
        }

        public string HelpDetail
        {
            get
            {
                switch (InternalTab)
                {
                    case LevelsInternalTab.Levels:
                        return Utility.LoadString("Category_Visualizzazione_Livelli");
                    case LevelsInternalTab.Reverberation:
                        return Utility.LoadString("Category_Visualizzazione_Riverberi");
                    case LevelsInternalTab.Indexes:
                        return Utility.LoadString("Category_Visualizzazione_Indici");
                    default:
                        return Utility.LoadString("Category_Modulo_NS_SIS_SoundInsulationStudio");
                }
            }
        }
        #endregion

        #region comandi

        public RelayCommand AxisScaleSettingsCommand
        {
            get
            {
                if (_axisScaleSettingsCommand == null)
                    _axisScaleSettingsCommand = new RelayCommand(new Action<object>(AxisScaleSettingsCommand_Execute), new Predicate<object>(AxisScaleSettingsCommand_CanExecute));
                return _axisScaleSettingsCommand;
            }
        }

        private void AxisScaleSettingsCommand_Execute(object obj)
        {
            if (MainVM?.CurrentProject?.Config != null)
            {
                // The callback receives the current settings and returns the edited ones. A
                // missing callback or a null result leaves everything unchanged. Otherwise the
                // settings are stored, the project is marked modified, both child view models get
                // their part, and the level plots are redrawn.
                if (AxisSettingsAction?.Invoke(MainVM.CurrentProject.Config.AxisSettings) is AxisSettings axis)
                {
                    MainVM.CurrentProject.Config.AxisSettings = axis;
                    MainVM.CurrentProject.Status = MiriLia.NsUtility.ModifyStatus.Modified;
                    Reverberation.AxisChange(MainVM?.CurrentProject?.Config.AxisSettings.ReverberationSettings);
                    Levels.AxisChange(MainVM?.CurrentProject?.Config.AxisSettings.LevelsSettings);
                    Levels.Plots.ForEach(p => p.ScottPlott?.Refresh());
                }
            }
        }

        private bool AxisScaleSettingsCommand_CanExecute(object obj)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Returns the lowest value over every aggregate spectrum; for example, minima of 20 and 35
        /// give 20. With an empty TableAggregate it returns double.MaxValue.
        /// </summary>
        public double GetLevelsMinAmplitude()
        {
            double mine = double.MaxValue;
            foreach (var k in Levels.Table.TableAggregate.Keys)
            {
                var min = Levels.Table.TableAggregate[k].ArrayValues.Min();
                if (mine > min)
                    mine = min;
            }

            return mine;
        }

        /// <summary>
        /// Mirror of GetLevelsMinAmplitude; an empty TableAggregate yields double.MinValue.
        /// </summary>
        internal double GetLevelsMaxAmplitude()
        {
            double maxe = double.MinValue;
            foreach (var k in Levels.Table.TableAggregate.Keys)
            {
                var max = Levels.Table.TableAggregate[k].ArrayValues.Max();
                if (maxe < max)
                    maxe = max;
            }

            return maxe;
        }
        /// <summary>
        /// Only the first entry of Riverberi, in dictionary enumeration order, is scanned, using
        /// the minimum of each item's FirstValues. With no entries it returns double.MaxValue.
        /// </summary>
        public double GetReverberationMinAmplitude()
        {
            double mine = double.MaxValue;

            if (Reverberation.Table.Riverberi.Count > 0)
            {
                var dinamica = Reverberation.Table.Riverberi.First();
                foreach (var ri in dinamica.Value)
                {
                    var min = ri.FirstValues.Min();
                    if (min < mine)
                        mine = min;
                }
            }

            return mine;
        }
        /// <summary>
        /// Same scan as the minimum over the first Riverberi entry; with no entries it returns
        /// double.MinValue.
        /// </summary>
        public double GetReverberationMaxAmplitude()
        {
            double maxe = double.MinValue;

            if (Reverberation.Table.Riverberi.Count > 0)
            {
                var dinamica = Reverberation.Table.Riverberi.First();
                foreach (var ri in dinamica.Value)
                {
                    var max = ri.FirstValues.Max();
                    if (max > maxe)
                        maxe = max;
                }
            }

            return maxe;
        }
        /// <summary>
        /// T30 values are divided by 1000 before returning; a smallest value of 850 gives 0.85.
        /// Without a T30 row the result is 0.
        /// </summary>
        public double GetMinDecayTime()
        {
            double min = 0;
            var t30 = Reverberation.Table.TableMaster.FirstOrDefault<DinamicaSpectreValue>(r => r.Dinamica == SettoriDecadimento.T30);
            if (t30 != null)
            {
                min = t30.Value.ArrayValues.Min();
            }

            return min / 1000.0;
        }
        /// <summary>
        /// Without a T30 row the default 1000 gives 1. Otherwise the largest T30 value is divided
        /// by 1000, so 2400 gives 2.4.
        /// </summary>
        internal double GetMaxDecayTime()
        {
            double max = 1000;
            var t30 = Reverberation.Table.TableMaster.FirstOrDefault<DinamicaSpectreValue>(r => r.Dinamica == SettoriDecadimento.T30);
            if (t30 != null)
            {
                max = t30.Value.ArrayValues.Max();
            }

            return max / 1000;
        }

        /// <summary>
        /// Only the first aggregate spectrum's bands are used. Third-octave bands are used when the
        /// table is empty or that spectrum has no bands.
        /// </summary>
        public IEnumerable<BandWithName> GetBandsLevels()
        {
            double[] bands;

            if (Levels.Table.TableAggregate.Count > 0 && Levels.Table.TableAggregate.First().Value.Bands.Length > 0)
            {
                bands = Levels.Table.TableAggregate.First().Value.Bands;
            }
            else
            {
                bands = OctaveMeasureDoc.GetThirdBands();
            }

            return bands.Select(b => new BandWithName(b));
        }

        /// <summary>
        /// Same fallback rule as GetBandsLevels, returning the first entry of the chosen band
        /// array.
        /// </summary>
        internal double GetMinBandLevels()
        {
            if (Levels.Table.TableAggregate.Count > 0 && Levels.Table.TableAggregate.First().Value.Bands.Length > 0)
            {
                return Levels.Table.TableAggregate.First().Value.Bands[0];
            }
            else
            {
                return OctaveMeasureDoc.GetThirdBands()[0];
            }
        }

        /// <summary>
        /// Same fallback rule as GetBandsLevels, returning the last entry of the chosen band array.
        /// </summary>
        internal double GetMaxBandLevels()
        {
            if (Levels.Table.TableAggregate.Count > 0 && Levels.Table.TableAggregate.First().Value.Bands.Length > 0)
            {
                return Levels.Table.TableAggregate.First().Value.Bands.Last();
            }
            else
            {
                return OctaveMeasureDoc.GetThirdBands().Last();
            }
        }

        /// <summary>
        /// Uses the reverberation table's own bands, or third-octave bands when that array is
        /// empty.
        /// </summary>
        public IEnumerable<BandWithName> GetBandsReverberation()
        {
            double[] bands;

            if (Reverberation.Table.Bands.Length > 0)
            {
                bands = Reverberation.Table.Bands;
            }
            else
            {
                bands = OctaveMeasureDoc.GetThirdBands();
            }

            return bands.Select(b => new BandWithName(b));
        }

        /// <summary>
        /// Same rule as GetBandsReverberation, returning the first band.
        /// </summary>
        internal double GetMinBandReverberation()
        {
            if (Reverberation.Table.Bands.Length > 0)
            {
                return Reverberation.Table.Bands[0];
            }
            else
            {
                return OctaveMeasureDoc.GetThirdBands()[0];
            }
        }
        /// <summary>
        /// Same rule as GetBandsReverberation, returning the last band.
        /// </summary>
        internal double GetMaxBandReverberation()
        {
            if (Reverberation.Table.Bands.Length > 0)
            {
                return Reverberation.Table.Bands.Last();
            }
            else
            {
                return OctaveMeasureDoc.GetThirdBands().Last();
            }
        }

        /// <summary>
        /// Scans the T20 decays, skipping null entries, and takes the time of day of each first
        /// timestamp in seconds since midnight; a first timestamp at 00:00:02.5 gives 2.5. The
        /// start value of 1000 is returned when there is no T20 entry or no earlier time.
        /// </summary>
        internal double GetMinTime()
        {
            double min = 1000;
            if (Reverberation.Table.Riverberi.ContainsKey(SettoriDecadimento.T20) != false)
            {
                foreach (var ri in Reverberation.Table.Riverberi[SettoriDecadimento.T20])
                {
                    if (ri != null)
                    {
                        if (ri.Timestamps[0].TimeOfDay.TotalSeconds < min)
                            min = ri.Timestamps[0].TimeOfDay.TotalSeconds;
                    }
                }
            }

            return min;
        }
        /// <summary>
        /// Takes the last timestamp of each non-null T20 decay. The result is 0 when T20 is absent.
        /// </summary>
        internal double GetMaxTime()
        {
            double max = 0;

            if (!Reverberation.Table.Riverberi.ContainsKey(SettoriDecadimento.T20))
                return max;

            foreach (var ri in Reverberation.Table.Riverberi[SettoriDecadimento.T20])
            {
                if (ri != null)
                {
                    var len = ri.Timestamps.Length;
                    if (ri.Timestamps[len - 1].TimeOfDay.TotalSeconds > max)
                        max = ri.Timestamps[len - 1].TimeOfDay.TotalSeconds;
                }
            }

            return max;
        }

        /// <summary>
        /// Removal is left to the owner through CloseAction; nothing happens if it is unset.
        /// </summary>
        internal void Close()
        {
            CloseAction?.Invoke(this);
        }

        /// <summary>
        /// Each aggregate spectrum is followed by its Details, in table order, giving one flat
        /// list.
        /// </summary>
        internal IEnumerable<SpectreValue> GetMisureVisualizzate()
        {
            var misVisibili = new List<SpectreValue>();
            foreach (SpectreValue sv in Levels.Table.TableAggregate.Values)
            {
                misVisibili.Add(sv);
                if (sv.Details != null)
                    misVisibili.AddRange(sv.Details);
            }

            return misVisibili;
        }

        /// <summary>
        /// Imposta il tempo di decadimento in secondi sul decadimento corrente
        /// </summary>
        public void SetDecadimento(Decadimento dec)
        {
            // The band at BandSelected, together with the table's dinamica, detail index and
            // impulse flag, picks which decay of the current position is updated. Nothing happens
            // when there is no position.
            if (Reverberation.Table != null)
            {
                var rTable = Reverberation.Table;
                var frequency = rTable.Bands[rTable.BandSelected];
                PosizioneSorgente?.SetDecadimento(rTable.Dinamica, rTable.DetailSelectedIndex, rTable.ShowImpulse, frequency, dec);
            }
        }

        /// <summary>
        /// Receives the current axis settings and returns the edited settings, or null to cancel.
        /// It is used by AxisScaleSettingsCommand_Execute.
        /// </summary>
        public Func<MiriLia.NsModules.Model.AxisSettings, MiriLia.NsModules.Model.AxisSettings> AxisSettingsAction { get; set; }

        public Action<AxisSettings> AxisSettingsChanged { get; set; }
        public Action<AnalisiVM> CloseAction { get; set; }
    }
}
