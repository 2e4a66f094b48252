/*
 * Builds one detail panel for a single measurement at one dynamic range. It splits that
 * measurement's time history into one time history per band and pairs each with the decay computed
 * for the same band. The impulse or the regular data set is used, depending on the plot table's
 * ShowImpulse flag. Picking a band in the panel sends its index to the main time plot's table, and
 * AllineaMainPlot passes horizontal edges to that plot. The Id combines the analysis id and the
 * detail id, so each panel is tied to one measurement.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Reverberation
{
    public class ReverbMultiDecayVM : MainVMPartBase
    {
        /// <summary>
        /// The Id is assigned before any data lookup, so it is set even when no data is found.
        /// </summary>
        public ReverbMultiDecayVM(ReverbTimePlotVM plotVM, IAnalisiAttiva analisi, DinamicaSpectreValue detail) : base(analisi.MainVM)
        {
            Id = ReverbMultiDecayVM.GetId(analisi, detail);
            _partition = analisi;
            string thName = detail.MisuraName;
            // Generic third-octave labels serve as a fallback. They are replaced by the analysis'
            // reverberation bands only when a matching time history exists.
            this.Bands = FrequencyBand._labels3;
            if (analisi.Reverberation.TableActive != null)
            {
                // ShowImpulse selects the time histories and the decays together, so the two
                // always come from the same set.
                Dictionary<SettoriDecadimento, List<TimeHistory>> kind = plotVM.Table.ShowImpulse? analisi.Reverberation.TableActive.ImpulseRiverberi: analisi.Reverberation.TableActive.Riverberi;
                Dictionary<SettoriDecadimento, Dictionary<string, List<Decadimento>>> decadimenti = plotVM.Table.ShowImpulse? analisi.Reverberation.TableActive.DecadimentiImpulsePerDinamicaPerMisura: analisi.Reverberation.TableActive.DecadimentiPerDinamicaPerMisura;
                // Matches by name prefix and takes the shortest hit, so an exact name match is
                // preferred over a longer name that merely starts with this one.
                TimeHistory mh = kind[detail.Dinamica].Where(r => r.Name.StartsWith(thName)).OrderBy(r => r.Name.Length).FirstOrDefault();
                // The per-band lists use positions counted from zero, while the time history holds
                // the full band range, so the position must be shifted by this offset.
                int firstBandIndex = analisi.Reverberation.TableActive.FirstBandIndex;
                // When no time history matches, Detail stays null and Header stays empty.
                if (mh != null)
                {
                    List<TimeHistoryAndDecay> values = new List<TimeHistoryAndDecay>();
                    BandWithName[] vm3rd = analisi.GetBandsReverberation().ToArray();
                    this.Bands = vm3rd.Select(b => b.Display).ToArray();
                    this.Header = $@"{detail.MisuraName} - {detail.Dinamica}";
                    for (int i = 0; i < vm3rd.Length; i++)
                    {
                        // Example: with firstBandIndex 3, list position 0 reads band 3 of the full
                        // time history.
                        TimeHistory single = mh.GetSingleValueTimehistory(i + firstBandIndex);
                        // If no decays are stored for this range and measurement, every band is
                        // skipped and Detail becomes an empty collection.
                        if (decadimenti.ContainsKey(detail.Dinamica) && decadimenti[detail.Dinamica].ContainsKey(detail.MisuraName))
                        {
                            // The decay is taken at the same position i, so the decay list must
                            // follow the order of the reverberation bands. BandIndex stores i
                            // without the offset.
                            values.Add(new TimeHistoryAndDecay(single, decadimenti[detail.Dinamica][detail.MisuraName][i], detail.Dinamica, i));
                        }
                    }
                    this.Detail=new RadObservableCollection<TimeHistoryAndDecay>(values);
                }
            }
            // The plot view model is stored last, after the bands and rows have been built.
            _plotVM = plotVM;
        }
        private Telerik.Windows.Data.RadObservableCollection<TimeHistoryAndDecay> _detail;
        public Telerik.Windows.Data.RadObservableCollection<TimeHistoryAndDecay> Detail
        {
            get
            {
                return _detail;
            }
            set
            {
                _detail = value;
                OnPropertyChanged("Detail");
            }
        }

        private string _header = string.Empty;
        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }
        private ReverbTimePlotVM _plotVM;
        private IAnalisiAttiva _partition;
        TimeHistoryAndDecay _bandSelected;
        public TimeHistoryAndDecay BandSelected
        {
            get
            {
                return this._bandSelected;
            }
            // Setting null clears only this selection and leaves the main plot table's selected
            // band unchanged.
            set
            {
                this._bandSelected = value;
                if (this._bandSelected != null)
                {
                    // Sends the band position counted from zero, the same index used to build this
                    // panel's rows.
                    this._plotVM.Table.BandSelected = this._bandSelected.BandIndex;
                }

                OnPropertyChanged("BandSelected");
            }
        }
        public string Id
        {
            get;set;
        }

        public string[] Bands
        {
            get;set;
        }

        /// <summary>
        /// Example: analysis id "A" and detail id "5" give "A_5".
        /// </summary>
        public static string GetId(IAnalisiAttiva partition, DinamicaSpectreValue detail)
        {
            return $"{partition.Id}_{detail.Id}";
        }
        /// <summary>
        /// Moves the main time plot's edges to match this panel. Any exception is logged and not
        /// rethrown, and nothing happens when no plotter is attached.
        /// </summary>
        public void AllineaMainPlot(double left, double right)
        {
            try
            {
                _plotVM?.Plot?.PosizionaEdges(left, right);
            }
            catch(Exception ex)
            {
                BaseLogged.log.Error(ex);
            }

        }
    }
    /// <summary>
    /// One row of the detail panel: the time history of a single band, its decay, and the dynamic
    /// range and band position it belongs to.
    /// </summary>
    public class TimeHistoryAndDecay
    {
        public TimeHistoryAndDecay(TimeHistory timeHistory, Decadimento decay, SettoriDecadimento dinamica, int bandIndex) 
        {
            TimeHistory = timeHistory;
            Decay = decay;
            this.Dinamica = dinamica;
            this.BandIndex = bandIndex;
        }
        public TimeHistory TimeHistory
        {
            get;set;
        }
        public Decadimento Decay { 
            get;set;
        }
        public SettoriDecadimento Dinamica
        {
            get;set;
        }
        public int BandIndex
        {
            get; set;
        }
    }
}
