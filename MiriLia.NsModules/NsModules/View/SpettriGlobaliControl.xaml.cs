/*
 * Shows the global spectra grid and exports it to Excel on demand. On load, the control registers
 * its export method as a delegate on the main view model's report tab, and report code calls that
 * delegate to get the workbook bytes. For the export, the instantaneous column is made visible,
 * the grid is written to a memory stream, and then the column is hidden again.
 */
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for SpettriGlobaliControl.xaml
    /// </summary>
    public partial class SpettriGlobaliControl : UserControl
    {
        public SpettriGlobaliControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows a wait cursor while exporting; the finally block restores the cursor even when the
        /// export throws.
        /// </summary>
        private byte[] GetExcelSpettriGlobali()
        {
            try
            {
                byte[] spettriGlobaliBuffer = new byte[0];
                // Set Mouse Cursor
                Mouse.OverrideCursor = Cursors.Wait;
                // Show column Instantaneous
                var group = GetColumnByName("ColumnInstantaneous");
                // The column is normally hidden and is shown only for the time of the export, so
                // that the workbook includes it.
                if (group != null) group.IsVisible = true;
                // Excel
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The grid is exported while the column is visible, so the workbook picks up
                    // its values.
                    Utility.ExportToExcel(this.SpettriGlobaliGrid, memoryStream, null, true);
                    spettriGlobaliBuffer = NsUtility.IO.GetBuffer(memoryStream);
                }
                // Hide column Instantaneous
                if (group != null) group.IsVisible = false;
                return spettriGlobaliBuffer;
            }
            finally
            {
                // Reset Mouse Cursor
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Linear scan that returns the first column whose Name matches, or null when none does.
        /// </summary>
        private GridViewColumn GetColumnByName(string name)
        {
            GridViewColumn c = null;
            foreach (GridViewColumn column in SpettriGlobaliGrid.Columns)
            {
                if (column.Name == name)
                {
                    c = column;
                    break;
                }
            }
            return c;
        }



        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {
                // Registered only when the DataContext at load time is a MainWindowViewModel;
                // otherwise the report tab gets no export delegate from this control.
                vm.TabReport.GetExcelSpettriGlobali = new Func<byte[]>(GetExcelSpettriGlobali);
            }

        }
    }
}
