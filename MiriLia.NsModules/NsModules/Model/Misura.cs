/*
 * Models one measured quantity as a tree item: its metadata document, a main time history with
 * per-unit and peak-filter variants, plotting style, and optional detail measures. Timestamps and
 * min/max values are computed lazily from the loaded history, fall back to static TimeSerie
 * queries when nothing is loaded, and are then cached in fields. Constructors cover copying,
 * deriving a renamed measure with a fresh id, and building from a MeasureDoc, where the id decides
 * whether the item is a running Leq. Assigning MainTimeHistory may reclassify ItemType when it
 * holds one sample, and LoadTimeHistory fills an empty history from storage over the current
 * interval.
 */
using MiriLia.NsAnalysisBase;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using static MiriLia.NsModules.Db.TimeSerie;
using MD=MiriLia.NsModules.Db.MeasureDoc;
using TS = MiriLia.NsModules.Db.TimeSerie;
using ODB = MiriLia.NsModules.Db;
using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.Model
{
    public class Misura : TreeViewElementBase, ITreeViewItem
    {
        public Misura() { }

        /// <summary>
        /// Copy keeping the same Id; Metadata is rebuilt through the MeasureDoc copy constructor,
        /// MainTimeHistory is the same object as src's, and SorgenteInfo is rebuilt only when src
        /// has a source, otherwise it stays null. ItemType is assigned before MainTimeHistory so
        /// the setter's single-sample check sees src's type.
        /// </summary>
        public Misura(Misura src)
        {
            this.Color = src.Color;
            this.ItemType = src.ItemType;
            this.Id = src.Id;
            this.MainTimeHistory = src.MainTimeHistory;
            this.Metadata = new MeasureDoc(src.Metadata);
            this.Name = src.Name;
            this.OriginalName = src.OriginalName;
            this.Parameter = src.Parameter;
            this.Parent = src.Parent;
            if (src.SorgenteInfo?.Sorgente != null)
            {
                this.SorgenteInfo = new NsSorgente(src.SorgenteInfo.Sorgente, src.Project, true);
            }
            this.Status = src.Status;
            this.LineWeight = src.LineWeight;
        }
        
        /// <summary>
        /// Derives a measure under a new name with a fresh GUID id, a metadata copy whose Id,
        /// measureId and name are replaced, and a link back to src in MisuraOriginal. No time
        /// history is carried over, so MainTimeHistory keeps its default.
        /// </summary>
        public Misura(string name, Misura src)
        {
            this.Id = Guid.NewGuid().ToString();
            Metadata = new MeasureDoc(src.Metadata)
            {
                Id = Id,
                measureId = name,
                name = name
            };
            ItemType = TreeViewItemType.Measure;
            Name = name;
            Parent = src.Parent;
            MisuraOriginal = src;
            LineWeight = src.LineWeight;
            Color = src.Color;
        }

        /// <summary>
        /// Name falls back to tempName and OriginalName to md.measureId when md.name is null or
        /// empty; color and lineWeight of -1 keep the defaults (transparent white, weight 1).
        /// </summary>
        public Misura(MeasureDoc md, string tempName, TreeViewElementBase parent, string id, int color = -1, int lineWeight = -1, TreeViewItemType itemType = TreeViewItemType.Measure)
        {
            Name = (string.IsNullOrEmpty(md.name)) ? tempName : md.name;
            OriginalName = (string.IsNullOrEmpty(md.name)) ? md.measureId : md.name;
            Parameter = md.parameter;
            Metadata = md;
            Parent = parent;
            Id = id;

            if (color != -1)
            {
                Color = System.Drawing.Color.FromArgb(color);
            }
            if (lineWeight != -1)
            {
                LineWeight = lineWeight;
            }
            // Starts from a history carrying only md's sampling period; samples are filled later,
            // for example by LoadTimeHistory.
            MainTimeHistory = new TimeHistory() { Period = md.period };
            // An id containing the running-Leq name between slashes marks a running Leq item, e.g.
            // ponderation "A" gives the segment "/LAeq,T/"; otherwise the itemType argument is
            // used.
            ItemType = (id.Contains("/" + Misura.GetRunningLeqName(md.ponderation) + "/"))?
                    ItemType = TreeViewItemType.MeasureRunningLeq:
                    itemType;
        }

        /// <summary>
        /// The octave document's measureId is the fallback name and its Id the item id, with no
        /// parent.
        /// </summary>
        public Misura(OctaveMeasureDoc omd): this((MeasureDoc )omd, omd.measureId, null, omd.Id) { }

        [JsonIgnoreAttribute]
        public MiriLia.NsUtility.TimeHistory FiltroSpiccoTimeHistory { get; set; } = new TimeHistory();
        [JsonIgnoreAttribute]
        private TimeHistory _mainTimeHistory = new TimeHistory();

        /// <summary>
        /// Detail measures attached to this one; MisureConDettaglio lists them after the parent
        /// measures.
        /// </summary>
        public List<Misura> DettaglioMisure { get; set; } = new List<Misura>();

        [JsonIgnoreAttribute]
        public Dictionary<UnitàDiMisura, TimeHistory> MainTimeHistoryUm { get; set; } = new Dictionary<UnitàDiMisura, TimeHistory>();

        [JsonIgnoreAttribute]
        public Dictionary<UnitàDiMisura, TimeHistory> FiltroSpiccoTimeHistoryUm { get; set; } = new Dictionary<UnitàDiMisura, TimeHistory>();

        public TreeViewItemType ItemType { get; set; } = TreeViewItemType.Measure;
        /// <summary>
        /// MaxValue and MinValue here are sentinels for "not computed yet"; the MinValue/MaxValue
        /// getters test them to decide whether to scan, and ResetMinMax restores them.
        /// </summary>
        private double _minValue = Double.MaxValue;
        private double _maxValue = Double.MinValue;
        [JsonIgnoreAttribute]
        private DateTime _firstTimeStamp = DateTime.MinValue;
        private DateTime _lastTimeStamp = DateTime.MinValue;
        private string _errorContent = String.Empty;
        /// <summary>
        /// Alpha 0 makes the default colour fully transparent.
        /// </summary>
        private System.Drawing.Color _color = System.Drawing.Color.FromArgb(0, System.Drawing.Color.White);
        private int _lineWeight = 1;


        public TimeHistory MainTimeHistory
        {
            get => _mainTimeHistory;
            set
            {
                _mainTimeHistory = value;
                // A null value leaves the connected history null.
                MainTimeHistoryConnected = value?.TimeHistoryConnected();
                // For Leq, hardware, single-data and Lep items, a history with exactly one
                // timestamp turns a Leq item into LeqSingleData and any other into
                // MeasureSingleData. The test ANDs ItemType with the combined flags, so any shared
                // bit counts.
                if (
                    ((int)ItemType & (int)(
                         TreeViewItemType.Leq |
                         TreeViewItemType.MeasureHw |
                         TreeViewItemType.LeqSingleData |
                         TreeViewItemType.MeasureSingleData |
                         TreeViewItemType.Lep) 
                       ) > 0 
                    && MainTimeHistory.Timestamps.Length == 1
                   )
                    ItemType = (ItemType == TreeViewItemType.Leq)?
                        TreeViewItemType.LeqSingleData:
                        TreeViewItemType.MeasureSingleData;
            }
        }
        [JsonIgnoreAttribute]
        public TimeHistory MainTimeHistoryConnected { get; set; }
        public MD Metadata { get; set; }

        [JsonIgnoreAttribute]
        public string MetadataString { get => GetMetadataString(Metadata, Intervallo); }

        public NsSorgente SorgenteInfo { get; set; }

        public DateTime FirstTimeStamp
        {
            get
            {
                // Passed to the storage query so it knows whether the metadata is an octave
                // document.
                bool Spectral = Metadata is OctaveMeasureDoc;
                if (_firstTimeStamp == DateTime.MinValue)
                {
                    if (this.MainTimeHistory?.Count > 0)
                    {
                        _firstTimeStamp = MainTimeHistory.FirstTimstamp();
                    }
                    else if (Metadata != null)
                    {
                        // With no loaded samples, asks storage using the document Id (or, if null,
                        // the nested metadata id) and the parameter (or, if null, the measure
                        // name).
                        _firstTimeStamp = TS.FirstTimeStamp(Metadata.Id ?? Metadata.metadata.id, Metadata.parameter ?? this.Name, Spectral);

                    }
                }
                return _firstTimeStamp;
            }
        }
        [JsonIgnoreAttribute]
        public DateTime LastTimeStamp
        {
            get
            {
                bool Spectral = Metadata is OctaveMeasureDoc;
                // Same lazy lookup as FirstTimeStamp, for the last sample.
                if (_lastTimeStamp == DateTime.MinValue)
                {
                    if (this.MainTimeHistory?.Count > 0)
                    {
                        _lastTimeStamp = MainTimeHistory.LastTimestamp();
                    }
                    else if (Metadata != null)
                    {
                        _lastTimeStamp = TS.LastTimeStamp(Metadata.Id ?? Metadata.metadata.id, Metadata.parameter ?? this.Name, Spectral);

                    }
                }
                return _lastTimeStamp;
            }
        }

        public virtual IntervalloDateTime Intervallo
        {
            get
            {
                // Built on every read from the cached timestamps; MetadataString and
                // LoadTimeHistory both use it.
                return new IntervalloDateTime()
                {
                    Start = this.FirstTimeStamp,
                    End = this.LastTimeStamp
                };
            }
        }

        [JsonIgnoreAttribute]
        public DateTime MedianTimeStamp
        {
            get
            {
                // Midpoint of the span, e.g. 10:00 to 10:10 gives 10:05.
                return (FirstTimeStamp + (LastTimeStamp - FirstTimeStamp) / 2);
            }
        }

        [JsonIgnoreAttribute]
        public double MinValue
        {
            get
            {
                // Scans every value row and keeps the smallest element, treating a null row as
                // MaxValue. If nothing lowers the sentinel, the scan runs again on the next read.
                if (_minValue == Double.MaxValue)
                {
                    if (MainTimeHistory?.Count > 0)
                    {
                        for (int i = 0; i < MainTimeHistory.Count; i++)
                        {
                            double[] vals = MainTimeHistory.Values[i];
                            var min = (vals == null) ? Double.MaxValue : vals.Min();
                            if (min < _minValue)
                            {
                                _minValue = min;
                            }
                        }
                    }
                }
                return _minValue;
            }
        }

        [JsonIgnoreAttribute]
        public double MaxValue
        {
            get
            {
                // Mirror of MinValue: a null row counts as MinValue and the largest element is
                // kept.
                if (_maxValue == Double.MinValue)
                {
                    if (MainTimeHistory?.Count > 0)
                    {
                        for (int i = 0; i < MainTimeHistory.Count; i++)
                        {
                            double[] vals = MainTimeHistory.Values[i];
                            var max = (vals == null) ? Double.MinValue: vals.Max();
                            if (max > _maxValue)
                            {
                                _maxValue = max;
                            }
                        }
                    }
                }
                return _maxValue;
            }
        }


        #region SHOW_DATA_IN_DATAGRID
        [JsonIgnoreAttribute]
        public string OriginalName { get; set; }
        public string Parameter { get; set; }
        [JsonIgnoreAttribute]
        public TimeSpan Durata
        {
            get
            {
                // Zero when neither timestamp could be resolved, since both are then
                // DateTime.MinValue.
                return LastTimeStamp - FirstTimeStamp;
            }
        }

        [JsonIgnoreAttribute]
        public string ErrorContent
        {
            get
            {
                return _errorContent;
            }
            set
            {
                _errorContent = value;
                OnPropertyChanged(nameof(ErrorContent));
            }
        }
        [JsonIgnoreAttribute]
        public bool Ricalcola { get; set; }

        public System.Drawing.Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }
        public int LineWeight
        {
            get
            {
                return _lineWeight;
            }
            set
            {
                _lineWeight = value;
                OnPropertyChanged(nameof(LineWeight));
            }
        }

        [JsonIgnoreAttribute]
        public ODB.OctaveMeasureDoc SpectralOriginal { get; set; }
        [JsonIgnoreAttribute]
        public Misura MisuraOriginal { get; set; }
        [JsonIgnoreAttribute]
        public double SpectralOriginalBand { get; set; }

        public string UnitàDiMisuraPesata
        {
            get
            {
                // Concatenates unit and weighting, e.g. "dB" and "A" give "dBA"; a null Metadata
                // yields an empty string.
                return $"{Metadata?.unitOfMeasure}{Metadata?.ponderation}";
            }
        }

        public int LivelloDiCampionamento { get; set; }

        public double? LivelloBandaLarga { get; set; }

        public double PeriodInSeconds
        {
            get
            {
                // Divides period by 1000 and rounds to two decimals, e.g. 1234 gives 1.23.
                return Math.Round(Metadata.period / 1000.0, 2);
            }
        }

        public string LabelForTree
        {
            get
            {
                // Shows period 0 when Metadata is null.
                return $"{this.Name} ({Metadata?.period ?? 0})";
            }
        }

        /// <summary>
        /// Builds a multi-line description with localized labels, one field per line, ending with
        /// the plotted interval; null input gives an empty string.
        /// </summary>
        public static string GetMetadataString(MeasureDoc measureDoc, IntervalloDateTime intervallo)
        {
            string md = String.Empty;
            if (measureDoc != null)
            {
                MeasureDoc md1 = measureDoc;
                md =
                    $"{ResourceDictionaries.Utility.LoadString("ParametroLabel")}: {md1.parameter}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("UnitàDiMisuraLabel")}: {md1.unitOfMeasure}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("PonderazioneLabel")}: {md1.ponderation}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("FrequenzaCampionamentoLabel")}: {md1.period}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("MeasureIntegrationLabel")}: {md1.integration}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("MeasureTypeLabel")}: {md1.type}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("MeasureClassLabel")}: {md1.classe}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("MeasureFormatLabel")}: {md1.format}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("IntervalloTracciato")}: {intervallo}";
            }
            // An octave document replaces the generic text entirely with its own field list; a
            // null ponderation is shown as "Z" and Third selects "1/3" or "1/1".
            if (measureDoc is ODB.OctaveMeasureDoc)
            {
                ODB.OctaveMeasureDoc md1 = (ODB.OctaveMeasureDoc)measureDoc;
                md =
                    $"{ResourceDictionaries.Utility.LoadString("NameLabel")}: {md1.Label(true)}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("ParametroLabel")}: {md1.name}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("UnitàDiMisuraLabel")}: {md1.unitOfMeasure}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("PonderazioneLabel")}: {md1.ponderation ?? "Z"}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("FrequenzaCampionamentoLabel")}: {md1.period}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("MeasureIntegrationLabel")}: {md1.integration}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("SpectreAverageTypeLabel")}: {md1.spectreAverageType}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("SpectreAverageWeight")}: {md1.spectreAverageWeight}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("MeasureClassLabel")}: {md1.classe}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("MeasureFormatLabel")}: {md1.format}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("IntervalloTracciato")}: {intervallo}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("SpectreTypeLabel")}: {(md1.Third ? "1/3" : "1/1")}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("AuxiliaryPonderationLabel")}: {md1.auxiliaryPond}{Environment.NewLine}" +
                    $"{ResourceDictionaries.Utility.LoadString("MeasureTypeLabel")}: {md1.type}{Environment.NewLine}";
            }

            return md;
        }
        #endregion SHOW_DATA_IN_DATAGRID
        /// <summary>
        /// False when Metadata or its parameter is null; otherwise defers to Metadata.IsLeq.
        /// </summary>
        public bool IsLeq()
        {
            var res = false;
            if (this.Metadata?.parameter != null)
            {
                res = this.Metadata.IsLeq;
            }
            return res;
        }

        /// <summary>
        /// Also counts as Leq when the integration is listed in
        /// GlobalConstants.INTEGRATION_FOR_LEQ.
        /// </summary>
        public bool IsLeqForEvent()
        {
            var res = IsLeq();
            if (!res)
            {
                res = GlobalConstants.INTEGRATION_FOR_LEQ.Contains(Metadata.integration);
            }
            return res;
        }

        /// <summary>
        /// Copies only name and plot style; Id, metadata and data stay as they are.
        /// </summary>
        public void SetIdentical(Misura src)
        {
            Name = src.Name;
            this.Color = src.Color;
            this.LineWeight = src.LineWeight;
        }

        /// <summary>
        /// A measure is a leaf: it matches only its own Id and returns null otherwise.
        /// </summary>
        public override TreeViewElementBase FindElementById(string id)
        {
            TreeViewElementBase treeViewItemBase = null;
            if (id == this.Id)
            {
                treeViewItemBase = this;
            }
            return treeViewItemBase;
        }

        public override string ToString()
        {
            return Name;
        }

        public override void SetUnmodified()
        {
            Status = ModifyStatus.Unmodified;
        }

        /// <summary>
        /// Builds an item for one band of an octave measure, with id "Id_band", e.g. Id "m1" and
        /// band 1000 give "m1_1000". Returns null when the metadata is not an octave document. No
        /// samples are attached; the source document and band are kept in SpectralOriginal and
        /// SpectralOriginalBand.
        /// </summary>
        public Misura GetFrequencyProfile(double b, Misura original)
        {
            Misura frequencyGraph = null;
            string idBand = GetIdBand(b);
            if (this.Metadata is OctaveMeasureDoc om)
            {
                string band = om.GetLabel(b.ToString());
                frequencyGraph = new Misura()
                {
                    Metadata = new MeasureDoc(om)
                    {
                        Id = idBand,
                        measureId = band,
                        name = band
                    },
                    Id = idBand,
                    ItemType = TreeViewItemType.Measure,
                    Name = band,
                    Parent = this.Parent,
                    SpectralOriginal = om,
                    SpectralOriginalBand = b,
                    MisuraOriginal = original
                };
            }
            return frequencyGraph;
        }

        internal string GetIdBand(double band)
        {
            return $"{Id}_{band}";
        }

        /// <summary>
        /// Returns the non-null measures, then each one's detail measures appended as-is, without
        /// recursion or null filtering. Null input returns null.
        /// </summary>
        public static List<Misura> MisureConDettaglio(ICollection<Misura> misureOriginali)
        {
            List<Misura> misure = misureOriginali?.Where(m => m != null).ToList();
            if (misureOriginali != null)
            {
                foreach (var misuraOri in misureOriginali)
                {
                    if (misuraOri != null)
                    {
                        if (misuraOri.DettaglioMisure?.Count > 0)
                        {
                            misure.AddRange(misuraOri.DettaglioMisure);
                        }
                    }
                }
            }
            return misure;
        }

        /// <summary>
        /// The timestamp at the returned index is compared again, so only an exact match returns
        /// its row; otherwise an empty array comes back.
        /// </summary>
        internal double[] GetValuesByTimestamp(DateTime positionXDT)
        {
            double[] vals = new double[0];
            if (MainTimeHistory?.Count > 0)
            {
                var idx =  MainTimeHistory.IndexOf(positionXDT, true);
                if (idx >= 0 && MainTimeHistory.Timestamps[idx] == positionXDT)
                {
                    vals = MainTimeHistory.Values[idx];
                }
            }
            return vals;
        }

        /// <summary>
        /// Empties the histories but keeps the cached timestamps and min/max; call ResetMinMax so
        /// values are rescanned.
        /// </summary>
        public void Clear()
        {
            this.MainTimeHistory.Clear();
            this.MainTimeHistoryUm.Clear();
            this.FiltroSpiccoTimeHistory.Clear();
            this.FiltroSpiccoTimeHistoryUm.Clear();
        }

        public static string GetRunningLeqName(string ponderation, bool traCursori = false)
        {
            // e.g. "A" gives "LAeq,T"; the MeasureDoc constructor looks for this text inside ids.
            var s = "L" + ponderation + "eq,T";
            if (traCursori)
            {
                s += " [" + ResourceDictionaries.Utility.LoadString("TraCursoriName") + "]";
            }
            return s;
        }

        /// <summary>
        /// Equal when base equality holds or when both are Misura with the same Id.
        /// </summary>
        public override bool Equals(object obj)
        {
            var res = base.Equals(obj);
            if (!res)
            {
                if (obj is Misura m)
                {
                    res = this.Id == m.Id;
                }
            }
            return res;
        }

        /// <summary>
        /// Restores the sentinels so the next MinValue/MaxValue read rescans MainTimeHistory.
        /// </summary>
        public void ResetMinMax()
        {
            _minValue = Double.MaxValue;
            _maxValue = Double.MinValue;
        }

        public void LoadTimeHistory()
        {
            // Loads only when the history exists and is empty; a null history fails the
            // null-conditional test and is left alone.
            if (MainTimeHistory?.Count==0)
            {
                // Uses the same id and parameter fallbacks as FirstTimeStamp, over Intervallo,
                // whose timestamps come from storage while nothing is loaded. The assignment goes
                // through the setter, so ItemType may be reclassified.
                MainTimeHistory = TS.GetTimeHistoryByDocId5(Metadata.Id ?? Metadata.metadata.id, Metadata.parameter ?? Name, new List<IntervalloDateTime>() { Intervallo });
            }

        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
