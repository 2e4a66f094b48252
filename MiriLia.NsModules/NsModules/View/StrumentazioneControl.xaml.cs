/*
 * Code-behind for the instrumentation grid, which lists StrumentoMisurazione rows. IsReadonly is
 * copied onto the grid, while BeginningEdit lets each row's flags decide which identity and
 * calibration-certificate cells are editable. When a sound level meter row is edited,
 * CellEditEnded copies its manufacturer, model and serial number, or its certificate data, onto
 * every row whose matching edit flag is false. These rows therefore always follow the meter's
 * values.
 */
using MiriLia.NsModules.Legacy;
using MiriLia.NsModules.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for StrumentazioneControl.xaml
    /// </summary>
    public partial class StrumentazioneControl : UserControl
    {
        public StrumentazioneControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Defaults to false, and every change is copied onto the grid through OnReadonlyChanged.
        /// </summary>
        public static readonly DependencyProperty IsReadonlyProperty =
          DependencyProperty.Register(nameof(IsReadonly), typeof(bool), typeof(StrumentazioneControl), new PropertyMetadata(false, OnReadonlyChanged));

        /// <summary>
        /// Applica alla griglia lo stato di sola lettura
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnReadonlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StrumentazioneControl uc = d as StrumentazioneControl;
            if (uc != null)
                uc.OnReadonlyChanged();
        }
        private void OnReadonlyChanged()
        {
            this.StrumentazioneGrid.IsReadOnly = this.IsReadonly;
        }
        public bool IsReadonly
        {
            get { return (bool)GetValue(IsReadonlyProperty); }
            set { SetValue(IsReadonlyProperty, value); }
        }

        private bool _onCellEdit = false;
        /// <summary>
        /// Each column group is gated by its own flag on the row. DurataCertificato is always
        /// cancelled, and rows that are not StrumentoMisurazione keep whatever Cancel value they
        /// already had.
        /// </summary>
        private void StrumentazioneGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            if (e.Cell.Column.UniqueName == "Manifacturer" || 
                e.Cell.Column.UniqueName == "Model" || 
                e.Cell.Column.UniqueName == "SerialNumber")
            {
                var strum = e.Row.Item as StrumentoMisurazione;
                if (strum != null)
                {
                    e.Cancel = !strum.CanEditSerialNumber;
                }
            }
            if (e.Cell.Column.UniqueName == "CertificatoTaratura" || 
                e.Cell.Column.UniqueName == "DataCertificatoTaratura")
            {
                var strum = e.Row.Item as StrumentoMisurazione;
                if (strum != null)
                {
                    e.Cancel = !strum.CanEditCertificato;
                }
            }
            if (e.Cell.Column.UniqueName == "DurataCertificato")
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Propagation runs only for a sound level meter row, only when ItemsSource is an
        /// IEnumerable of StrumentoMisurazione and the grid's DataContext is a StrumentazioneVM.
        /// </summary>
        private void StrumentazioneGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            var mis = e.Cell.ParentRow.Item as StrumentoMisurazione;
            if (mis != null && mis.Strumento == StrumentazioneEnum.SoundLevelMeter)
            {
                var list = this.StrumentazioneGrid.ItemsSource as IEnumerable<StrumentoMisurazione>;
                if (list != null && this.StrumentazioneGrid.DataContext is StrumentazioneVM)
                {
                    // Editing any one of the three identity cells copies all three values. For
                    // example, a new SerialNumber on the meter also rewrites Manifacturer and
                    // Model on every row whose CanEditSerialNumber is false.
                    if (e.Cell.Column.UniqueName == "Manifacturer" ||
                        e.Cell.Column.UniqueName == "Model" ||
                        e.Cell.Column.UniqueName == "SerialNumber")
                    {
                        foreach (var sfm in list.Where(s => s.CanEditSerialNumber == false))
                        {
                            sfm.Manifacturer = mis.Manifacturer;
                            sfm.Model = mis.Model;
                            sfm.SerialNumber = mis.SerialNumber;
                        }
                    }
                    // Both certificate fields are copied together onto every row whose
                    // CanEditCertificato is false.
                    if (e.Cell.Column.UniqueName == "CertificatoTaratura" || 
                        e.Cell.Column.UniqueName == "DataCertificatoTaratura")
                    {
                        foreach (var sfm in list.Where(s => s.CanEditCertificato == false))
                        {
                            sfm.CertificatoTaratura = mis.CertificatoTaratura;
                            sfm.DataCertificatoTaratura = mis.DataCertificatoTaratura;
                        }
                    }
                }
            }
        }
    }
}
