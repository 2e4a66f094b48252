/*
 * Hosts a spectral histogram plot and redraws it when the bound TimeStamp or Intervallo dependency
 * property is set. The plot object is read from Tag, so the redraw hooks, the right-click handler
 * and the export button do nothing until Tag holds a ScottPlotSpectralHistogram. Each redraw looks
 * up the NsVista in the main view model whose Plotters contain that histogram, then takes the
 * measurement, its time history and its unit from it. The main view model is reached through
 * DataContext, either directly or through a SpectralHistogramVM.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.View;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using Clipboard = System.Windows.Clipboard;

namespace MiriLia.NsModules.View
{
	/// <summary>
	/// SpectralHistogramControl.xaml 的交互逻辑
	/// </summary>
	public partial class SpectralHistogramControl : System.Windows.Controls.UserControl
	{
        /// <summary>
        /// DataContext must be a MainWindowViewModel or a SpectralHistogramVM; any other type makes
        /// the cast throw, and a null DataContext throws when MainVM is read.
        /// </summary>
        private MainWindowViewModel _mainVM
        {
		    get			
		    {
			    return DataContext is MainWindowViewModel mainVM ? mainVM : ((SpectralHistogramVM)DataContext).MainVM; 
            }
        }

        public SpectralHistogramControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The coerce callback serves as the change hook: it runs on every set, including a set to
        /// the same value, and returns the value unchanged.
        /// </summary>
        public static readonly DependencyProperty TimeStampProperty = DependencyProperty.Register("TimeStamp", typeof(DateTime), typeof(SpectralHistogramControl), new PropertyMetadata(DateTime.MinValue, null, new CoerceValueCallback(OnTimeStampChanged)));	//Istante di Acquisizione della misura che viene visualizzata
        public DateTime TimeStamp
        {
		    get 
		    {
			    return (DateTime)GetValue(TimeStampProperty); 
            }
		    set 
		    {
			    SetValue(TimeStampProperty, value); 
            }
        }

        static object OnTimeStampChanged(DependencyObject d, object value)
        {
            if (((SpectralHistogramControl)d).Tag is ScottPlotSpectralHistogram histogram)
                ((SpectralHistogramControl)d).OnTimeStampChanged(histogram, (DateTime)value);
            return value;
        }

        /// <summary>
        /// When no view owns the histogram, the Misura property supplies the time history and
        /// metadata, and the unit falls back to NonDefinito.
        /// </summary>
        private void OnTimeStampChanged(ScottPlotSpectralHistogram histogram, DateTime timeStamp)
        {
            var vista = _mainVM.TabViste2.FirstOrDefault(v => v.Plotters.Contains(histogram)) as NsVista;
            var timeHistory = vista?.FirstMisuraAssociata?.MainTimeHistory ?? Misura?.MainTimeHistory;
            var misura = vista?.FirstMisuraAssociata?.Metadata as OctaveMeasureDoc ?? Misura?.Metadata as OctaveMeasureDoc;
            // DateTime.MinValue is the property default, so it means no timestamp has been chosen
            // and nothing is drawn.
            if (misura != null && timeStamp != DateTime.MinValue && timeHistory != null)
            {
                int index = timeHistory.IndexOf(timeStamp, true);
                if (index >= 0)
                {
                    // The plot receives the timestamp stored at the found index, not the requested
                    // one.
                    DateTime data = timeHistory.Timestamps[index];
                    histogram.PlotSpectralHistogram(timeHistory, data, misura, vista?.UnitàDiMisura ?? UnitàDiMisura.NonDefinito, vista);
                }
            }
        }

        /// <summary>
        /// The default interval starts at DateTime.MinValue, which the change hook treats as unset.
        /// </summary>
        public static readonly DependencyProperty IntervalloProperty = DependencyProperty.Register("Intervallo", typeof(IntervalloDateTime), typeof(SpectralHistogramControl), new PropertyMetadata(new IntervalloDateTime() { Start = DateTime.MinValue, End = DateTime.MinValue }, null, new CoerceValueCallback(OnIntervalloChanged)));
        public IntervalloDateTime Intervallo
        {
		    get 
		    {
			    return (IntervalloDateTime)GetValue(IntervalloProperty); 
            }
		    set 
		    {
			    SetValue(IntervalloProperty, value); 
            }
        }
        static object OnIntervalloChanged(DependencyObject d, object value)
        {
            if (((SpectralHistogramControl)d).Tag is ScottPlotSpectralHistogram histogram)
                ((SpectralHistogramControl)d).OnIntervalloChanged(histogram, (IntervalloDateTime)value);
            return value;
        }

        /// <summary>
        /// Unlike the timestamp path, this path draws only when a view owning the histogram has an
        /// associated measurement with OctaveMeasureDoc metadata.
        /// </summary>
        private void OnIntervalloChanged(ScottPlotSpectralHistogram histogram, IntervalloDateTime intervallo)
        {
            var vista = _mainVM.TabViste2.FirstOrDefault(v => v.Plotters.Contains(histogram)) as NsVista;
            var misura = vista?.FirstMisuraAssociata?.Metadata as OctaveMeasureDoc;
            if (misura != null && intervallo.Start > DateTime.MinValue)
            {
                TimeHistory timeHistory = vista?.FirstMisuraAssociata.MainTimeHistory;
                // The unit comes from the view that owns this histogram.
                histogram.PlotSpectralHistogram(timeHistory, intervallo, misura, vista.UnitàDiMisura, vista);
            }
        }
        public Misura Misura { get; set;}

        private void WpfPlot_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// A right click passes the active bar to AddRemoveCursor, but only when its index is above
        /// zero.
        /// </summary>
        private void WpfPlot_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.Tag is ScottPlotSpectralHistogram histogram)
            {
                int index = histogram.GetBarActive();
                if (index > 0)
                    histogram.AddRemoveCursor(index, false, false);
            }
        }
        /// <summary>
        /// The command is attached every time the button loads. The dialog factory is installed
        /// only when the plot has none, so a factory already set elsewhere is kept.
        /// </summary>
        private void ToolbarSetAxisScale_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is Telerik.Windows.Controls.RadButton bn)
            {
                if (_mainVM != null)
                {
                    bn.Command = _mainVM.GetAxisScaleCommand();
                    if (_mainVM.Plot != null)
                    {
                        if (_mainVM.Plot.AxisSettings == null)
                        {
                            _mainVM.Plot.AxisSettings = DlgAxisSettings;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// SaveSettings runs whether the dialog was confirmed or not, but only a confirmed dialog
        /// returns its view model; otherwise the caller gets null.
        /// </summary>
        AxisSettingsVM DlgAxisSettings(MainWindowViewModel model, SetAxisScaleParameter par)
        {
            AxisSettingsVM result = null;
            var view = new AxisSettingsView(_mainVM, par);
            if (view.ShowDialog(Window.GetWindow(this), null) == true)
                result = (view as AxisSettingsView).ViewModel;

            view?.ViewModel?.SaveSettings();

            return result;
        }

        /// <summary>
        /// Export works only when DataContext is a SpectralHistogramVM whose plot is a spectral
        /// histogram; a notification follows the clipboard copy.
        /// </summary>
        private void ButtonEsportaBitmap_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is SpectralHistogramVM histVM)
            {
                if (histVM.ScottPlott is ScottPlotSpectralHistogram plot)
                {
                    var bmp = plot.GetCurrentBitmap(0, 0);
                    Clipboard.SetData(System.Windows.DataFormats.Bitmap, bmp);
                    _mainVM?.ShowInfo(Utility.LoadString("ImageInClipboardNotify"), null, 10);
                }
            }
        }
    }
}
