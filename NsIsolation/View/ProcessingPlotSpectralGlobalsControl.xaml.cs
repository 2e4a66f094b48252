/*
 * Shows one Misura's spectral globals in two ways: as a bar histogram and as a read-only grid of
 * band values. Each data-context handler first calls SetVM to prepare the plot view model's
 * SpectralHistogramVM from the octave bands in the Misura's metadata and the first row of its main
 * time history. The grid handler then refills SpectreValues, binds the grid and builds its
 * columns. The histogram handler attaches a plot object to the view model and draws it. Misura has
 * to be set before DataContext changes, or neither handler does anything.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using ScottPlot;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.View
{
    public partial class ProcessingPlotSpectralGlobalsControl : UserControl
    {
        private Misura? _misura;

        public ProcessingPlotSpectralGlobalsControl()
        {
            InitializeComponent();
        }

        public Misura? Misura
        {
            get { return _misura; }
            set
            { _misura = value; }
        }

        /// <summary>
        /// Does nothing while Misura is null. The first call creates the histogram view model, and
        /// later calls only overwrite its bands, document and bar values, so the two handlers can
        /// call it in either order.
        /// </summary>
        private void SetVM(IsolationMainVM? mainVM, OctaveMeasureDoc omd, IsolationPlotVM plot)
        {
            if (Misura != null)
            {
                if (plot.SpectralHistogramVM == null)
                {
                    plot.SpectralHistogramVM = new SpectralHistogramVM(mainVM, ModulesEnum.nsiso_processing)
                    {
                        Bands = omd.bands!,
                        MeasureDoc = omd,
                        BarValues = [.. Misura.MainTimeHistory.Values[0]],
                    };
                }
                else
                {
                    plot.SpectralHistogramVM.Bands = omd.bands!;
                    plot.SpectralHistogramVM.MeasureDoc = omd;

                    plot.SpectralHistogramVM.BarValues = [.. Misura.MainTimeHistory.Values[0]];
                }
                if (mainVM?.CurrentProject?.Building is not null)
                {
                    // A building band that is not in the list falls back to the edge of the range.
                    // For example, with 21 bands and a high band that is not found, endIndex
                    // becomes 20.
                    int startIndex = omd.bands.IndexOf(mainVM.CurrentProject.Building.LowFrequencyBand);
                    if (startIndex == -1)
                        startIndex = 0;
                    int endIndex = omd.bands.IndexOf(mainVM.CurrentProject.Building.HighFrequencyBand);
                    if (endIndex == -1)
                        endIndex = omd.bands.Count - 1;
                    plot.SpectralHistogramVM.SetFilterIndexes(startIndex, endIndex);
                }
            }
        }

        private void InitColumns(OctaveMeasureDoc omd, RadGridView grid, IsolationPlotVM plot)
        {
            grid.Columns.Clear();

            // A null FilteredBands gives an empty grid. Columns keep the order of omd.bands and
            // appear only for bands in the filtered set.
            List<double> filteredBands = plot.SpectralHistogramVM.FilteredBands ?? [];
            for (int i = 0; i < omd.bands.Count; ++i)
            {
                double value = omd.bands[i];
                if (filteredBands.Contains(value))
                {
                    var column = new GridViewDataColumn
                    {
                        Header = Facility.GetKilo(value.ToString(), "Hz"),
                        DataMemberBinding = new Binding($"Values[{value}]"),
                        IsSortable = false,
                        IsFilterable = false,
                        IsReadOnly = true
                    };
                    grid.Columns.Add(column);
                }
            }
        }

        private void ValuesGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is IsolationMainVM mainVM &&
                Misura?.Metadata is OctaveMeasureDoc omd)
            {
                var grid = sender as RadGridView;
                if (grid != null)
                {
                    if (mainVM.Plot is IsolationPlotVM plot)
                    {
                        SetVM(mainVM, omd, plot);

                        // Clearing first leaves exactly one SpectreValue, so the grid shows a
                        // single row.
                        plot.SpectreValues.Clear();
                        plot.SpectreValues.Add(new SpectreValue(plot.SpectralHistogramVM.Bands.ToArray(),
                                                                plot.SpectralHistogramVM.BarValues.ToArray(),
                                                                SettoriDecadimento.Ottave,
                                                                omd));

                        // The grid's source is the plot stored under this Misura's id in the
                        // processing tab, not mainVM.Plot.
                        string id = ProcessingTabVM.GetPlotId(Misura);
                        IsolationPlotVM? vmPlot = mainVM.ProcessingTab.Plots[id];
                        grid.SetBinding(DataControl.ItemsSourceProperty, new Binding("SpectreValues")
                        {
                            Source = vmPlot
                        });
                        // Columns are built after SetVM has applied the building's filter indexes,
                        // so they match the current band range.
                        InitColumns(omd, grid, plot);
                    }
                }
            }
        }

        private void GlobalHistogram_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is IsolationMainVM mainVM &&
                Misura?.Metadata is OctaveMeasureDoc omd)
            {
                if (sender is WpfPlot plotter)
                {
                    if (mainVM.Plot is IsolationPlotVM plot)
                    {
                        SetVM(mainVM, omd, plot);

                        IsolationSpectralHistogram histogram = new(plotter, mainVM, null, plot.SpectralHistogramVM);
                        // Storing the histogram in the view model lets the view model reach the
                        // plotter after this handler returns.
                        plot.SpectralHistogramVM.ScottPlott = histogram;
                        // The histogram is drawn from the full main time history and its first
                        // time stamp, in dB.
                        histogram.PlotSpectralHistogram(Misura.MainTimeHistory, Misura.FirstTimeStamp, omd, UnitàDiMisura.dB);
                    }
                }
            }
        }
    }
}
