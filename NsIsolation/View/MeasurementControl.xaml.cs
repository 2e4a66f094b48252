/*
 * Draws one spectrum into a ScottPlot WPF plot when that plot finishes loading. The host must set
 * SpectralVM and Values, place an OctaveMeasureDoc in Tag, and give the control an IsolationMainVM
 * data context beforehand. If any of these is missing, nothing is drawn. A new
 * ScottPlotSpectralHistogram is stored on SpectralVM and then renders Values.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.View.ScottPlott;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ViewModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for MeasurementControl.xaml
    /// </summary>
    public partial class MeasurementControl : UserControl
    {
        public SpectralHistogramVM SpectralVM { get; set; }
        public SpectreValue Values { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public MeasurementControl()
        {
            InitializeComponent();
        }

        private void WpfPlot_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ScottPlot.WpfPlot plot)
            {
                if (SpectralVM != null)
                {
                    if (DataContext is IsolationMainVM vm)
                    {
                        if (Values != null)
                        {
                            if (Tag is OctaveMeasureDoc doc)
                            {
                                // Replacing Tag with the document's Id makes the type check fail
                                // on any later Loaded event. The histogram is therefore built and
                                // drawn only once per document.
                                Tag = doc.Id;
                                SpectralVM.ScottPlott = new ScottPlotSpectralHistogram(plot, vm, SpectralVM);

                                if (SpectralVM.ScottPlott is ScottPlotSpectralHistogram spectralHistogram)
                                {
                                    // DrawSpectrals takes a list, so the single Values is wrapped
                                    // in one.
                                    spectralHistogram.DrawSpectrals(new List<SpectreValue>() { Values }, null, true, true);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
