/*
 * Holds band spectra (band frequency to level) together with their display state for the levels
 * and reverberation tables: type label, colour, line width, opacity, visibility, an active flag
 * and nested Details rows. A SpectreValue that carries a MeasureDoc is a detail row. Changing
 * Active on such a row also updates the document and rebuilds the owning table, and a static flag
 * stops that rebuild from triggering the same propagation again. The constructors map values to
 * bands in different ways: by index, by position in the third-octave list, or not at all.
 * DinamicaSpectreValue groups the reverberation spectrum of one decay sector with per-measurement
 * detail rows and can recompute its averaged value for each band from the active details.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using MathNet.Numerics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Media;
using Telerik.Windows.Data;
using Color = System.Drawing.Color;
using Brush = System.Windows.Media.Brush;

namespace MiriLia.NsModules.NsIsolation.Model
{
    public class SpectreValue : ViewModelBase
    {
        public string Header { get; set; } = "";


        public const string ID_GLOBAL = "GGGGGGGGGGGGG";

        /// <summary>
        /// Static, so it is shared by all instances: while one Active change is propagating to its
        /// table, Active changes on any other SpectreValue only update that object.
        /// </summary>
        private static bool _setActive = false;

        private RadObservableCollection<SpectreValue> _details = new();
        private bool _isExpanded = false;
        private SpectreValue _detailSelected = null;

        protected bool _active = true;
        private bool _show = false;
        private LevelsPlotEnum _type = LevelsPlotEnum.None;
        private string _typeDescription = string.Empty;
        private Color _color = Color.Black;
        /// <summary>
        /// -1 means not set yet; each constructor replaces it with 1 for detail rows and 2
        /// otherwise.
        /// </summary>
        private int _lineWidth = -1;
        private int _opacity = 255;
        private Dictionary<double, double> _values = new();
        private Dictionary<double, Brush> _cellsBackground = new();
        private SettoriDecadimento _dinamica = SettoriDecadimento.Mean;

        /// <summary>
        /// Empty spectrum with the empty Guid as Id and no bands; MeasureDoc is null here, so the
        /// line width becomes 2.
        /// </summary>
        public SpectreValue()
        {
            Id = Guid.Empty.ToString();
            Bands = Array.Empty<double>();
            Values = new Dictionary<double, double>();


            if (_lineWidth == -1)
                LineWidth = (IsDetail ? 1 : 2);

            
        }

        /// <summary>
        /// Gets a fresh Guid Id and leaves Type at None. Values are paired by index only when both
        /// arrays have the same length; otherwise the spectrum stays empty.
        /// </summary>
        public SpectreValue(double[] bands, double[] values, SettoriDecadimento dinamica, OctaveMeasureDoc omd)
        {
            Id = Guid.NewGuid().ToString();
            Bands = bands;
            Dinamica = dinamica;
            this.MeasureDoc = omd;
            if (bands.Length == values.Length)
            {
                // Bands must be distinct, because Dictionary.Add throws on a repeated key.
                for (int i = 0; i < values.Length; i++)
                    Values.Add(bands[i], values[i]);
            }

            if (_lineWidth == -1)
                LineWidth = (IsDetail ? 1 : 2);
        }

        /// <summary>
        /// Copy constructor. Without withValues the copy has no values, which lets Simplify refill
        /// it. The Id is copied, so the copy keeps the source's identity.
        /// </summary>
        public SpectreValue(SpectreValue src, bool withValues = false, LevelsPlotEnum type =  LevelsPlotEnum.None)
        {
            // None means the source's type is inherited.
            Type = type == LevelsPlotEnum.None ? src.Type : type;
            Dinamica = src.Dinamica;
            if (withValues)
                foreach (var kvp in src.Values)
                    Values.Add(kvp.Key, kvp.Value);

            Bands = src.Bands;
            Header = src.Header;
            MeasureDoc = src.MeasureDoc;
            Parent = src.Parent;
            Posizione = src.Posizione;
            Id = src.Id;
            if (_lineWidth == -1)
                LineWidth = (IsDetail ? 1 : 2);
            // Assigned last, after MeasureDoc, Parent and Posizione. Copying an inactive row that
            // has all three links therefore runs the full propagation: the document is set
            // inactive, the row is hidden through Show and the table is rebuilt.
            Active = src.Active;
        }

        public SpectreValue(LevelsPlotEnum type, double[] bands, double[] values, string id, OctaveMeasureDoc omd = null)
        {
            Id = id;
            Type = type;
            // Pairs entries up to the shorter array; for example, 5 bands and 3 values give 3
            // entries.
            for (int i = 0; i < bands.Length && i < values.Length; i++)
                Values.Add(bands[i], values[i]);

            Header = type switch
            {
                LevelsPlotEnum.Reference => Utility.LoadString("IndexesRowReferenceHeader"),
                LevelsPlotEnum.ShiftedReference => Utility.LoadString("IndexesRowShiftedReferenceHeader"),
                LevelsPlotEnum.Deviance => Utility.LoadString("IndexesRowDevianceHeader"),
                _ => ""
            };
            MeasureDoc = omd;
            Bands = bands;
            if (_lineWidth == -1)
                LineWidth = (IsDetail ? 1 : 2);

        }

        public SpectreValue(SettoriDecadimento dinamica, double[] bands, double[] values, string id, LevelsPlotEnum type, OctaveMeasureDoc omd)
        {
            Id = id;
            Type = type;
            Dinamica = dinamica;
            var halfBands10 = OctaveMeasureDoc.GetThirdBands();

            // Null or empty values leave the spectrum empty.
            if (values != null && values.Length > 0)
                for (var i = 0; i < bands.Length; i++)
                {
                    var j = i;
                    // When fewer bands are given than the full third-octave list but the values
                    // cover that whole list, each band takes the value at its position in the full
                    // list. A band that is not in the list gets index -1 and is skipped. In every
                    // other case values are paired by index, and indexes beyond the values array
                    // are skipped.
                    if (bands.Length < halfBands10.Length && values.Length == halfBands10.Length)
                        j = Array.IndexOf(halfBands10, bands[i]);

                    if (j >= 0 && j < values.Length)
                        Values.Add(bands[i], values[j]);
                }

            Bands = bands;
            MeasureDoc = omd;
            if (_lineWidth == -1)
                LineWidth = (IsDetail ? 1 : 2);
        }

        /// <summary>
        /// Builds an active spectrum for the Global sector with no values. Its Id is the Global
        /// name, so every instance built this way shares the same Id.
        /// </summary>
        public SpectreValue(DbSpectreValue dbsv, double[] bands, LevelsPlotEnum type, OctaveMeasureDoc omd)
        {
            Bands = bands;
            Type = type;
            Active = true;
            Dinamica = SettoriDecadimento.Global;

            MeasureDoc = omd;

            Id = SettoriDecadimento.Global.ToString();

            if (_lineWidth == -1)
                LineWidth = (IsDetail ? 1 : 2);
        }

        public double[] Bands { get; private set; }


        /// <summary>
        /// Also refreshes TypeDescription with a localized label for the source, receiver,
        /// background and receiver-minus-background types, and an empty label for any other type.
        /// </summary>
        public LevelsPlotEnum Type
        {
            get => _type;
            set
            {
                _type = value;
                OnPropertyChanged(nameof(Type));
                TypeDescription = (_type switch
                {
                    LevelsPlotEnum.Sorgente => Utility.LoadString("EmitterLabel"),
                    LevelsPlotEnum.Ricevente => Utility.LoadString("ReceiverLabel"),
                    LevelsPlotEnum.Fondo => Utility.LoadString("ReceiverBgnLabel"),
                    LevelsPlotEnum.DiffRiceventeFondo => Utility.LoadString("DiffRiceventeFondoLabel"),
                    _ => "",
                });
            }
        }

        public string TypeDescription
        {
            get => _typeDescription;
            set
            {
                _typeDescription = value;
                OnPropertyChanged(nameof(TypeDescription));
            }
        }

        public Dictionary<double, double> Values
        {
            get => _values;
            set
            {
                _values = value;
                OnPropertyChanged(nameof(Values));
            }
        }

        public SettoriDecadimento Dinamica
        {
            get => _dinamica;
            set
            {
                _dinamica = value;
                OnPropertyChanged(nameof(Dinamica));
            }
        }

        /// <summary>
        /// A new array copied from Values on every read.
        /// </summary>
        public double[] ArrayValues => Values.Values.ToArray();

        [JsonIgnore]
        public OctaveMeasureDoc MeasureDoc { get; set; }
        [JsonIgnore]
        public LevelsTableVM Parent { get; set; }
        [JsonIgnore]
        public SourcePosition Posizione { get; set; } = null;
        public string Id { get; set; }
        [JsonIgnore]
        public bool IsExpanded
        {
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
            get { return _isExpanded; }
        }

        public RadObservableCollection<SpectreValue> Details
        {
            get => _details;
            set
            {
                _details = value;
                OnPropertyChanged(nameof(Details));
            }
        }

        public SpectreValue DetailSelected
        {
            get => _detailSelected;
            set
            {
                _detailSelected = value;
                OnPropertyChanged(nameof(DetailSelected));
            }
        }

        public virtual bool Active
        {
            get => _active;
            set
            {
                // Only a real change notifies and propagates.
                if (_active != value)
                {
                    _active = value;
                    OnPropertyChanged(nameof(Active));
                    OnPropertyChanged(nameof(ActiveTooltip));
                    // Deactivating also hides the row, and the Show setter then informs Parent.
                    if (!_active)
                        Show = false;

                    // Propagation needs the document, the table and the position; a spectrum
                    // missing any of them only changes itself.
                    if (MeasureDoc != null && Parent != null && Posizione != null && !_setActive)
                    {
                        // The flag is raised before InitTable because rebuilding the table can set
                        // Active on other spectra; those changes then stay local. The flag is
                        // lowered afterwards.
                        _setActive = true;
                        MeasureDoc.Active = value;
                        Parent.MainVM?.PartitionAttiva?.OnPropertyChanged(nameof(ViewModel.AnalisiVM.PosizioneSorgente));
                        Parent.InitTable(Posizione, true);
                        _setActive = false;
                    }
                }
            }
        }

        public string ActiveTooltip =>
            Active ? Utility.LoadString("DeActivateDetailMeasureTooltip") : Utility.LoadString("ActivateDetailMeasureTooltip");

        /// <summary>
        /// Notifies on every assignment, even without a change, and asks Parent to show or hide
        /// this row.
        /// </summary>
        public bool Show
        {
            get => _show;
            set
            {
                _show = value;

                OnPropertyChanged(nameof(Show));
                OnPropertyChanged(nameof(ShowTooltip));

                Parent?.ShowDetailMeasurement(this, value);
            }
        }

        public string ShowTooltip =>
            !Show ? Utility.LoadString("ShowDetailMeasureTooltip") : Utility.LoadString("HideDetailMeasureTooltip");

        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        public int LineWidth
        {
            get => _lineWidth;
            set
            {
                _lineWidth = value;
                OnPropertyChanged(nameof(LineWidth));
            }
        }

        public int Opacity
        {
            get => _opacity;
            set
            {
                _opacity = value;
                OnPropertyChanged(nameof(Opacity));
            }
        }

        /// <summary>
        /// Label falls back from the document's Label2 to the Id, then to an empty string.
        /// </summary>
        public string Display => MeasureDoc?.Label2 ?? Id ?? "";

        /// <summary>
        /// A spectrum is a detail row exactly when it carries a MeasureDoc.
        /// </summary>
        public bool IsDetail => MeasureDoc != null;


        public Dictionary<double, Brush> CellsBackground
        {
            get => _cellsBackground;
            set
            {
                _cellsBackground = value;
                OnPropertyChanged(nameof(CellsBackground));
            }
        }

        /// <summary>
        /// Copies the metadata without values, then adds one entry for each requested band, with 0
        /// for bands that are missing. For example, {125:40, 250:42} simplified to {250, 500} gives
        /// {250:42, 500:0}. Bands still holds the source's array.
        /// </summary>
        public SpectreValue Simplify(double[] bands)
        {
            var result = new SpectreValue(this);
            foreach (var b in bands)
                result.Values.Add(b, Values.GetValueOrDefault(b));

            return result;
        }

        /// <summary>
        /// Joins the two parts with an underscore, using empty text for null parts; for example
        /// ("A","B") gives "A_B".
        /// </summary>
        public static string GetDetailId(string arg1, string arg2)
        {
            return (arg1 ?? string.Empty) + "_" + (arg2 ?? string.Empty);
        }

        /// <summary>
        /// Uses the document Id when there is one. Otherwise it takes the text after the first
        /// underscore of Id, which reverses GetDetailId: "A_M1" gives "M1". An Id with no
        /// underscore, or with the underscore at its start, is returned whole.
        /// </summary>
        public string GetMisuraName()
        {
            var misuraName = MeasureDoc?.Id;
            if (misuraName == null)
            {
                misuraName = Id;
                var guidIndex = Id.IndexOf('_');
                if (guidIndex > 0)
                    misuraName = Id.Substring(guidIndex + 1);
            }

            return misuraName;
        }


    }

    /// <summary>
    /// One decay sector's reverberation spectrum, either as an average row with its detail rows or
    /// as a single detail row.
    /// </summary>
    [DebuggerDisplay("{MisuraName} - Details {Details?.Count}")]
    public class DinamicaSpectreValue : ViewModelBase
    {
        
        private bool _isSelectedSetting = false;
        private SettoriDecadimento _dinamica;
        private bool _isSelected = false;
        private bool _isConfirmed = false;
        private string _dinamicaText = string.Empty;

        public ObservableCollection<DinamicaSpectreValue> Details { get; set; } = new();

        public LevelsPlotEnum PlotType { get; set; } = LevelsPlotEnum.None;

        public DinamicaSpectreValue(string misuraName, SettoriDecadimento dinamica,
            SpectreValue value, ReverbTableVM table,
            DecayType decayType,
            IEnumerable<DinamicaSpectreValue> details = null, LevelsPlotEnum plotType = LevelsPlotEnum.None)
        {
            Dinamica = dinamica;
            DecayType = decayType;
            // An explicit plotType wins. Otherwise the row is a detail when no details are passed
            // and an average when they are.
            var type = plotType == LevelsPlotEnum.None ? (details == null ? LevelsPlotEnum.ReverberationDetail : LevelsPlotEnum.ReverberationAverage) : plotType;
            // A detail row gets the sector in brackets followed by the first ten characters of the
            // measurement name; an average row gets the sector name; any other type gets an empty
            // id.
            var id = type == LevelsPlotEnum.ReverberationDetail ? $"[{Dinamica}]{misuraName.Substring(0, Math.Min(10, misuraName.Length))}" : type == LevelsPlotEnum.ReverberationAverage ? dinamica.ToString() : string.Empty;

            Value = new SpectreValueReverberation(value, table, type, true, id);

            if (type == LevelsPlotEnum.ReverberationDetail)
            {
                // Replaces the truncated id with the full sector_measurement form that
                // GetMisuraName can split back apart.
                Value.Id = SpectreValue.GetDetailId(Dinamica.ToString(), misuraName);
            }
            if (details != null)
            {
                // Rebuilds each passed detail as a new spectrum that carries its label as id, its
                // active flag, its attachment flag and its pair found among the same details. The
                // rows are then sorted by measurement name.
                var values = new List<DinamicaSpectreValue>();
                foreach (var d in details)
                {
                    var val = new SpectreValueReverberation(
                            d.Dinamica,
                            d.Value.Bands,
                            d.Value.ArrayValues,
                            d.Value.MeasureDoc?.Label2 ?? string.Empty,
                            d.Value.MeasureDoc,
                            d.Value.Active)
                    {
                        FromAttachment = d.Value.FromAttachment,
                        PairDetail = d.Value.GetPairDetail(details)
                    };
                    var item = new DinamicaSpectreValue(d.MisuraName, d.Dinamica, val, d.Table, d.DecayType);
                    values.Add(item);
                }

                Details = new(values.OrderBy(d => d.MisuraName));

            }

            Table = table;

            // A new Guid for every instance, separate from Value.Id.
            Id = Guid.NewGuid().ToString();

            MisuraName = misuraName;

        }

        /// <summary>
        /// Copies the row onto another table and plot type. Each detail is copied with its values,
        /// plot type and Id.
        /// </summary>
        public DinamicaSpectreValue(
            DinamicaSpectreValue src, ReverbTableVM table, LevelsPlotEnum type)
        {
            Dinamica = src.Dinamica;
            DecayType = src.DecayType;
            Value = new SpectreValueReverberation(src.Value, table, type, true);
            if (src.Details != null)
            {
                var values = new List<DinamicaSpectreValue>();
                foreach (var d in src.Details)
                {
                    var item = new DinamicaSpectreValue(d.MisuraName, d.Dinamica, new(d.Value, true, d.PlotType), d.Table, d.DecayType) { Id = d.Id };
                    values.Add(item);
                }

                Details = new(values.OrderBy(d => d.MisuraName));

            }

            Id = src.Id;
            MisuraName = src.MisuraName;
            Table = table;
            PlotType = type;
        }

        public string Id { get; set; }

        public ReverbTableVM Table { get; set; } = null;


        public SettoriDecadimento Dinamica
        {
            get => _dinamica;
            set
            {
                _dinamica = value;
                // Only sectors other than Global change DinamicaText, shown as the sector name
                // with "(avg)"; a Global row keeps its previous text, which starts empty.
                if (_dinamica != SettoriDecadimento.Global)
                    DinamicaText = $"{_dinamica}(avg)";
                OnPropertyChanged(nameof(Dinamica));
            }
        }

        public string DinamicaText
        {
            get => _dinamicaText;
            set
            {
                _dinamicaText = value;
                OnPropertyChanged(nameof(DinamicaText));
            }
        }

        public SpectreValueReverberation Value { get; set; }
        public string MisuraName { get; set; }
        public DecayType DecayType { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsConfirmed
        {
            get => _isConfirmed;
            set
            {
                _isConfirmed = value;
                OnPropertyChanged(nameof(IsConfirmed));
            }
        }

        /// <summary>
        /// Replaces the band's value with the mean of the active details; for example, active
        /// details at 30 and 34 give 32. Every active detail must contain the band, and if no
        /// detail is active Average throws on the empty sequence.
        /// </summary>
        public void SetAverage(double band)
        {
            if (Details?.Count > 0 &&
                Value.Values.ContainsKey(band))
            {
                Value.Values[band] = Details.Where(d => d.Value.Active).Select(d => d.Value.Values[band]).Average();
            }
        }

        /// <summary>
        /// Produces one DbSpectreValue for each detail whose measurement name has an entry in
        /// decadimenti; any other detail is skipped.
        /// </summary>
        internal List<DbSpectreValue> GetDbSpectreValue(Dictionary<string, List<Decadimento>> decadimenti, double[] bands)
        {
            var result = new List<DbSpectreValue>();
            foreach (var d in Details)
            {
                if (decadimenti.ContainsKey(d.MisuraName))
                {
                    var dbsp = new DbSpectreValue(d.MisuraName, decadimenti[d.MisuraName]);
                    result.Add(dbsp);
                }
            }
            return result;
        }
    }
}
