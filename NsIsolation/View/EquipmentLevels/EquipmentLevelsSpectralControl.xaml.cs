/*
 * Connects a ScottPlot spectral plot and a Timestamp dependency property to the spectral view
 * model of the active equipment, which is reached through an AnalisiNavigationItem DataContext.
 * When the plot finishes loading, it is wrapped in an IsolationSpectralHistogram and stored on
 * that view model. Each non-default Timestamp set on the control is written into the same view
 * model.
 */
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ViewModel;
using ScottPlot;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View.EquipmentLevels
{
    /// <summary>
    /// Logica di interazione per EquipmentLevelsSpectralControl.xaml
    /// </summary>
    public partial class EquipmentLevelsSpectralControl : UserControl
    {
        public EquipmentLevelsSpectralControl()
        {
            InitializeComponent();
        }

        #region DependencyProperty Timestamp

        /// <summary>
        /// OnTimestampChanged is registered as the coerce callback, not the change callback (which
        /// is null), so it runs on every set of the value and returns the value unchanged.
        /// </summary>
        public static readonly DependencyProperty TimestampProperty = DependencyProperty.Register("Timestamp",
            typeof(DateTime),
            typeof(EquipmentLevelsSpectralControl),
            new PropertyMetadata(default(DateTime), null, OnTimestampChanged)
            );
        public DateTime Timestamp
        {
            get { return (DateTime)GetValue(TimestampProperty); }
            set { SetValue(TimestampProperty, value); }
        }


        private static object? OnTimestampChanged(DependencyObject d, object? value)
        {
            if (d is EquipmentLevelsSpectralControl control)
                control.OnTimeStampChanged((DateTime)value!);

            return value;
        }


        private void OnTimeStampChanged(DateTime timeStamp)
        {

            if (DataContext is AnalisiNavigationItem NavMain && NavMain.MainVM.EquipmentAttivo != null)
            {
                // The default DateTime is also the property's default, so it is skipped; an unset
                // value never overwrites the view model's timestamp.
                if (timeStamp != default)
                {
                    NavMain.MainVM.EquipmentAttivo.Levels.Spectral.Timestamp = timeStamp;
                }
            }
        }

        #endregion


        private void PlotSpectral_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is WpfPlot src)
            {
                var NavMain = DataContext as AnalisiNavigationItem;
                if (NavMain != null)
                {
                    if (NavMain.MainVM.EquipmentAttivo != null)
                    {
                        // The spectral view model is both passed to the histogram and the place
                        // the histogram is stored; nothing is created if no equipment is active
                        // when the plot loads.
                        NavMain.MainVM.EquipmentAttivo.Levels.Spectral.ScottPlott = 
                            new IsolationSpectralHistogram(src, NavMain.MainVM, null, NavMain.MainVM.EquipmentAttivo.Levels.Spectral);
                    }
                }
            }
        }
    }
}
