namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The plot members of the main view model: the plot open and the plot commands.</summary>
    public partial class MainWindowViewModel
    {
        private PlotVM _plot;
        private PlotCommands _comandiGrafici;

        /// <summary>The plot of the measurement open.</summary>
        public PlotVM Plot { get => _plot; set { _plot = value; OnPropertyChanged(nameof(Plot)); } }

        /// <summary>The plot commands (a program may set its own).</summary>
        public PlotCommands ComandiGrafici { get => _comandiGrafici ??= new PlotCommands(this); set => _comandiGrafici = value; }
    }
}
