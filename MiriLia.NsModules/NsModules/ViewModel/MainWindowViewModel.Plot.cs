namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The plot members of the main view model: the plot open and the plot commands.</summary>
    public partial class MainWindowViewModel
    {
        private PlotVM _plot;
        private PlotCommands _comandiGrafici;
        private SorgentiCommands _comandiSorgenti;

        /// <summary>The plot of the measurement open.</summary>
        public PlotVM Plot { get => _plot; set { _plot = value; OnPropertyChanged(nameof(Plot)); } }

        /// <summary>The plots open, by the id of the view that shows each.</summary>
        public System.Collections.Generic.Dictionary<string, PlotVM> Plots { get; } = new System.Collections.Generic.Dictionary<string, PlotVM>();

        /// <summary>
        /// The command that asks the user for the axis settings of the plot open and gives them to
        /// it (the parameter, when a SetAxisScaleParameter, says which axes).
        /// </summary>
        public RelayCommand GetAxisScaleCommand()
        {
            return new RelayCommand(p => Plot?.SetAxisScale(p as Db.SetAxisScaleParameter ?? new Db.SetAxisScaleParameter()), p => Plot != null);
        }

        /// <summary>The analysis window active when it is a view of measurements, null otherwise.</summary>
        public Model.NsVista VistaAttiva => VistaAttiva2 as Model.NsVista;

        /// <summary>The commands of the noise sources (the audio player, the interval played).</summary>
        public SorgentiCommands ComandiSorgenti => _comandiSorgenti ??= new SorgentiCommands(this);

        /// <summary>The plot commands (a program may set its own).</summary>
        public PlotCommands ComandiGrafici { get => _comandiGrafici ??= new PlotCommands(this); set => _comandiGrafici = value; }
    }
}
