using System.Windows;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.View;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>The members of the main view model that the statistics analyses use.</summary>
    public partial class MainWindowViewModel
    {
        private RelayCommand _analisiStatisticaCommand;

        /// <summary>
        /// The statistical analysis of the type given (a ConfAnalisiStatisticaVM.ConfStatisticaType or its name,
        /// from the Statistics menu): its settings, then the analysis kept on the document and shown.
        /// </summary>
        public RelayCommand AnalisiStatisticaCommand => _analisiStatisticaCommand ??= new RelayCommand(p =>
        {
            var tipo = p is ConfAnalisiStatisticaVM.ConfStatisticaType t ? t : Enum.Parse<ConfAnalisiStatisticaVM.ConfStatisticaType>(p?.ToString() ?? "Std");
            var vm = new ConfAnalisiStatisticaVM(this, tipo);
            if (new OkCancelWindow { Content = new ConfAnalisiStatisticaControl { DataContext = vm }, DataContext = vm }.ShowDialog(Application.Current.MainWindow, this) == true)
                MostraAnalisiStatistica(vm.Calcola());
        }, _ => CurrentProject != null);

        private RelayCommand _statisticheNelTempoCommand;

        /// <summary>
        /// The level statistics in time of the selected statistics measurement (View menu): their table
        /// (StatisticsTimeTableVM) and their heat map in a statistics tab.
        /// </summary>
        public RelayCommand StatisticheNelTempoCommand => _statisticheNelTempoCommand ??= new RelayCommand(_ =>
        {
            var misura = MisuraSelected;
            var tabella = new MiriLia.NsEnvironment.ViewModel.StatisticsTimeTableVM(this, misura.Document, misura.Name);
            MostraAnalisi(new Telerik.Windows.Controls.RadGridView { DataContext = tabella, ItemsSource = tabella.Eventi });
            var mappa = Model.NsStatistics.ToAnalisiStatisticaResult(tabella.Eventi.OfType<Model.NsStatistics>().ToList(), misura);
            if (mappa != null)
            {
                TabStatistica([mappa], CurrentProject, ConfAnalisiStatisticaVM.ConfStatisticaType.ProfiloTemporale);
                TabRisultati.ComandiAnalisi.PlotTabstatistiche([mappa]);
            }
        }, _ => MisuraSelected?.Metadata is StatisticsTimeMeasureDoc && MisuraSelected.Document != null && CurrentProject != null);

        /// <summary>The statistics that the active statistics tab shows, null when the active tab is not one.</summary>
        public Model.NsVistaStatistica VistaStatAttiva => VistaAttiva2 as Model.NsVistaStatistica;

        /// <summary>
        /// The plot of the statistics tab vista for the layout tipo asks for; a tab of percentiles gets their table
        /// (Plots[vista.Id].PercentiliVM, which PercentiliControl shows).
        /// </summary>
        private ScottPlotStatistic NuovoPlotStatistica(Model.NsVistaStatistica vista, MainPlotControl window, List<AnalisiStatisticaResult> statistiche, ConfAnalisiStatisticaVM.ConfStatisticaType tipo)
        {
            var plot = NuovoPlotStatistica(window, statistiche, tipo);
            var percentili = statistiche.FirstOrDefault(s => s.Type == StatisticType.Percentili);
            if (percentili != null)
                Plots[vista.Id] = new PlotVM(this, plot, Module)
                {
                    PercentiliVM = new PercentiliGridVM(this)
                    {
                        Statistica = percentili,
                        Percentili = new(percentili.Percentili.Select(p => new PercentiliView { Level = p.Key, Value = p.Value, IdStatistica = percentili.Id }))
                    }
                };
            return plot;
        }

        private ScottPlotStatistic NuovoPlotStatistica(MainPlotControl window, List<AnalisiStatisticaResult> statistiche, ConfAnalisiStatisticaVM.ConfStatisticaType tipo)
        {
            var docId = statistiche.FirstOrDefault()?.DocumentId ?? string.Empty;
            // The spectra per period open on the first percentile asked for.
            if (tipo == ConfAnalisiStatisticaVM.ConfStatisticaType.ProfiloSpectral)
                ComandiGrafici.PercentilePerPeriodoSelected = statistiche.FirstOrDefault()?.Parameters?.Percentili.FirstOrDefault();
            return tipo switch
            {
                ConfAnalisiStatisticaVM.ConfStatisticaType.ProfiloTemporale => new ScottPlotStatisticHeatMap(window.MainPlot, window, statistiche, docId),
                ConfAnalisiStatisticaVM.ConfStatisticaType.Spectral => new ScottPlotStatisticSpectral(window.MainPlot, window, statistiche[0], docId),
                ConfAnalisiStatisticaVM.ConfStatisticaType.ProfiloSpectral => new ScottPlotStatisticHeatMapSpectral(window.MainPlot, window, statistiche, docId),
                _ => new ScottPlotStatisticDistribution(window.MainPlot, window, statistiche, docId)
            };
        }

        /// <summary>The analysis joins the statistics of the results panel, which opens its tabs.</summary>
        private void MostraAnalisiStatistica(AnalisiStatistica analisi)
        {
            var vista = new NsAnalisiStatisticaView(analisi, analisi.Distribuzioni, analisi.ProbabilitàCumulative, analisi.CalcoloPercentilii,
                analisi.DistribuzioniTemporali, analisi.SpectralStatistics, analisi.DocumentId, TabRisultati);
            TabRisultati.AnalisiStatistiche.Add(vista);
            TabRisultati.OpenItemCommand.Execute(vista);
        }
    }
}
