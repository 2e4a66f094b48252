namespace MiriLia.NsModules.ViewModel
{
    public partial class PlotCommands
    {
        /// <summary>
        /// The details of a statistics plot show while the active tab is a heat map of spectral statistics per period
        /// (its percentile, the spectrum and the band under the cursors) or is a statistics tab with percentiles (their
        /// table; only such a statistics tab has a plot in Plots).
        /// </summary>
        public System.Windows.Visibility DistribuzioneDettaglioVisibility =>
            _mainVM.TagTabAttiva is View.ScottPlotStatisticHeatMapSpectral || (_mainVM.VistaStatAttiva != null && _mainVM.Plots.ContainsKey(_mainVM.VistaStatAttiva.Id))
                ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

        private double? _percentilePerPeriodoSelected;

        /// <summary>
        /// The percentile whose spectra per period the active statistics tab shows (the toolbar's choice among
        /// VistaStatAttiva.PercentiliPerPeriodo); the tab's plot is drawn again for it.
        /// </summary>
        public double? PercentilePerPeriodoSelected
        {
            get => _percentilePerPeriodoSelected;
            set
            {
                _percentilePerPeriodoSelected = value;
                OnPropertyChanged(nameof(PercentilePerPeriodoSelected));
                (_mainVM.TagTabAttiva as View.ScottPlotStatistic)?.Refresh();
            }
        }
    }
}
