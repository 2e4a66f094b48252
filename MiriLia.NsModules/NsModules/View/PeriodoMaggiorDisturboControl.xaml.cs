/*
 * A control that, when its DataContext is a PeriodoMaggiorRumoreVM, gives that view model a
 * callback exporting the _gridPeriodi grid as Excel bytes. This lets the view model obtain the
 * spreadsheet without referencing the view. IsNotReport is a bool dependency property that
 * defaults to true.
 */
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    public partial class PeriodoMaggiorDisturboControl : UserControl
    {
        public PeriodoMaggiorDisturboControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty IsNotReportProperty = DependencyProperty.Register("IsNotReport", typeof(bool), typeof(PeriodoMaggiorDisturboControl), new PropertyMetadata(true));

        public bool IsNotReport
        {
            get { return (bool)GetValue(IsNotReportProperty); }
            set { SetValue(IsNotReportProperty, value); }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as PeriodoMaggiorRumoreVM;
            if (vm != null)
            {
                // The delegate is assigned again on every DataContext change, so each new view
                // model receives it.
                vm.GetExcelTable = GetExcelTable;
            }
        }

        private byte[] GetExcelTable()
        {
            var result = new byte[0];
            try
            {
                using (var ms = new MemoryStream())
                {
                    Utility.ExportToExcel(_gridPeriodi, ms, null, true);
                    result = ms.ToArray();
                }
            }
            catch (Exception e)
            {
                // Any export failure is logged, and the empty array set above is returned, so
                // callers receive zero bytes instead of an exception.
                _log.Log.Error(e);
            }
            return result;
        }

        private BaseLogged _log = new BaseLogged();
    }
}
