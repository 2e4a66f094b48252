using System;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// View model of a measurement's plot pane: its id and title, the spectral view models that
    /// go with it, and the axis settings asked of the user (AxisSettings, set by the view that
    /// opens the dialog) and given to the plot (SetAxis, set by the view that holds the plot).
    /// </summary>
    public partial class PlotVM : ViewModelBase, IDisposable
    {
        private string _title = string.Empty;
        private SpectralHistogramVM _spectralHistogramVM;
        private SpectralProfileVM _spectralProfileVM;

        public PlotVM(MainWindowViewModel mainVM, IPlotter plotter, ModulesEnum module)
        {
            MainVM = mainVM;
            ScottPlott = plotter;
            Module = module;
        }

        public string Id { get; } = Guid.NewGuid().ToString();

        public MainWindowViewModel MainVM { get; set; }

        public ModulesEnum Module { get; }

        /// <summary>The plot of the measurement.</summary>
        public IPlotter ScottPlott { get; set; }

        public string Title { get => _title; set { _title = value; OnPropertyChanged(nameof(Title)); } }

        public SpectralHistogramVM SpectralHistogramVM { get => _spectralHistogramVM; set { _spectralHistogramVM = value; OnPropertyChanged(nameof(SpectralHistogramVM)); } }

        public SpectralProfileVM SpectralProfileVM { get => _spectralProfileVM ??= new SpectralProfileVM(MainVM); set { _spectralProfileVM = value; OnPropertyChanged(nameof(SpectralProfileVM)); } }

        /// <summary>Asks the user for axis settings (null when cancelled).</summary>
        public Func<MainWindowViewModel, SetAxisScaleParameter, AxisSettingsVM> AxisSettings { get; set; }

        /// <summary>Applies axis settings to the plot; false when the plot rejects them.</summary>
        public Func<AxisSettingsVM, bool> SetAxis { get; set; }

        /// <summary>True while the plot can still move its time window in a direction (true: right, towards the end).</summary>
        public Func<bool, bool> IsAlignToBorder { get; set; }

        /// <summary>Move the plot's time window left or right by a span (set by the view that holds the plot).</summary>
        public Action<TimeSpan> SliceMoveLeft { get; set; }

        public Action<TimeSpan> SliceMoveRight { get; set; }

        /// <summary>Raised to show the whole measurement again on the overview map and the plots it drives.</summary>
        public event Action PlotMapResetEvent;

        private RelayCommand _resetCommand, _sliceMoveCommand;

        /// <summary>
        /// Moves the time window by its own width: towards the end when the parameter is true or
        /// "Right", towards the start otherwise; only while the plot is not at that border.
        /// </summary>
        public RelayCommand SliceMoveCommand => _sliceMoveCommand ??= new RelayCommand(SliceMoveCommand_Execute, p => IsAlignToBorder?.Invoke(IsNext(p)) ?? false);

        private static bool IsNext(object p) => p is true || string.Equals(p as string, "Right", StringComparison.OrdinalIgnoreCase) || string.Equals(p as string, "true", StringComparison.OrdinalIgnoreCase);

        private void SliceMoveCommand_Execute(object p)
        {
            if (ScottPlott == null)
                return;
            var (min, max) = ScottPlott.GetCurrentMinMaxTime();
            var slice = max - min;
            if (IsNext(p))
                SliceMoveRight?.Invoke(slice);
            else
                SliceMoveLeft?.Invoke(slice);
        }

        public RelayCommand ResetCommand => _resetCommand ??= new RelayCommand(_ => PlotMapResetEvent?.Invoke());

        /// <summary>The settings the user chose in the dialog, or null without a dialog or when cancelled.</summary>
        public AxisSettingsVM RaiseAxisSettings(SetAxisScaleParameter par)
        {
            return AxisSettings?.Invoke(MainVM, par);
        }

        /// <summary>Gives the settings to the plot; false when there is no plot or it rejects them.</summary>
        public bool RaiseSetAxisEvent(AxisSettingsVM settings)
        {
            return SetAxis?.Invoke(settings) ?? false;
        }

        /// <summary>
        /// Masks the time window the plot shows: a new mask source over it joins the project's
        /// sources. Null without a plot, a project or a window.
        /// </summary>
        public virtual NsSorgente? AddMask()
        {
            var project = MainVM?.CurrentProject;
            if (ScottPlott == null || project == null)
                return null;
            var (start, end) = ScottPlott.GetCurrentMinMaxTime();
            if (end <= start)
                return null;
            var id = Guid.NewGuid().ToString();
            var sorgente = new Sorgente { Id = id, Name = "Mask", Maschera = true };
            sorgente.Intervalli.Add(new IntervalloDateTime(start, end));
            var mask = new NsSorgente(sorgente, project, false);
            project.Sorgenti.Add(mask);
            project.Status = ModifyStatus.Modified;
            return mask;
        }

        /// <summary>Asks the user for axis settings and gives them to the plot.</summary>
        public virtual void SetAxisScale(SetAxisScaleParameter par)
        {
            var settings = RaiseAxisSettings(par);
            if (settings != null)
            {
                RaiseSetAxisEvent(settings);
            }
        }

        /// <summary>Lets go of the plot and of the view's callbacks when the view closes.</summary>
        public void Dispose()
        {
            ScottPlott = null;
            AxisSettings = null;
            SetAxis = null;
            IsAlignToBorder = null;
            SliceMoveLeft = null;
            SliceMoveRight = null;
            PlotMapResetEvent = null;
        }

        private SpectralColorMapVM _spectralColorMapVM;

        /// <summary>The view model of the spectral colour map of the measurement (made with the plot's first use of it).</summary>
        public SpectralColorMapVM SpectralColorMapVM { get => _spectralColorMapVM ??= new SpectralColorMapVM(MainVM); set { _spectralColorMapVM = value; OnPropertyChanged(nameof(SpectralColorMapVM)); } }

        private PercentiliGridVM _percentiliVM;

        /// <summary>The percentiles table of a statistics plot (PercentiliControl), over the statistic shown.</summary>
        public PercentiliGridVM PercentiliVM { get => _percentiliVM ??= new PercentiliGridVM(MainVM); set { _percentiliVM = value; OnPropertyChanged(nameof(PercentiliVM)); } }
    }
}
