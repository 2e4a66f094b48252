/*
 * Code-behind for the window that shows a MeasurementTableVM in a Telerik grid. The constructor
 * points the view model's delegates at methods here, which build the columns, colour the selected
 * band's column, select and scroll to a row, and close the window. Rows are loaded and bound only
 * in the Loaded handler, and closing the window detaches the view model from the IsolationMainVM.
 */
using MiriLia.NsEnvironment.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace MiriLia.NsModules.View
{
    public partial class MeasurementTableView : Window
    {
        private bool _onSelectColumn = false;

        public MeasurementTableView(MainWindowViewModel mainVM, TimeHistory th, IEnumerable<BandWithName> bands, string measurementName)
        {
            InitializeComponent();
            // Column creation and closing go through the Dispatcher because they touch UI
            // elements, and only the headers of the SetTableColumns arguments are used. SelectBand
            // and SetRowAction run on the caller's thread.
            ViewModel = new MeasurementTableVM(mainVM, th, bands, measurementName)
            {
                SetTableColumns = (headers, eventHeaders, unitHeader, unitValues) => Dispatcher.Invoke(() => SetColumns(headers)),
                SelectBand = SelectColumn,
                SetRowAction = SelectRow,
                CloseAction = () => Dispatcher.Invoke(() => Close())
            };
            DataContext = ViewModel;
        }

        private MeasurementTableVM ViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// Creates the columns for the columns defined by 'headers'
        /// </summary>
        private void SetColumns(List<string> headers)
        {
            MeasurementTable.Grid.Columns.Clear();
            // Column 0 shows the timestamp, bound once, with its format from the
            // StringFormatTimeTime application resource; FindResource throws if that resource is
            // missing, and headers must hold at least one entry.
            GridViewColumn c = new GridViewDataColumn()
            {
                Header = headers[0],
                DataMemberBinding = new Binding("TimeStamp") { Mode = BindingMode.OneTime },
                IsReadOnly = true,
                DataFormatString = System.Windows.Application.Current.FindResource("StringFormatTimeTime").ToString()
            };

            MeasurementTable.Grid.Columns.Add(c);

            for (int i = 1; i < headers.Count; i++)
            {
                // Header i shows band cell i-1 because column 0 holds the timestamp. For example,
                // header 3 binds to Values[2], and its IsSelected is true when BandSelected on the
                // grid's DataContext equals 2.
                c = new GridViewDataColumn()
                {
                    Header = headers[i],
                    DataMemberBinding = new Binding($"Values[{i - 1}]"),
                    IsReadOnly = true
                };

                // Bind IsSelected using a custom property
                c.SetBinding(
                    GridViewColumn.IsSelectedProperty,
                    new Binding("DataContext.BandSelected")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(RadGridView), 1),
                        Converter = new MiriLia.NsIsolation.Converter.BandIndexToColumnSelected(),
                        ConverterParameter = (i - 1).ToString()
                    });

                MeasurementTable.Grid.Columns.Add(c);
            }
        }

        private void SelectColumn(int bandIndex)
        {
            var vm = MeasurementTable.Grid;
            _onSelectColumn = true;
            DeselectAllColumns(vm);
            // Every column is cleared to transparent first, so an index outside the band columns
            // leaves none highlighted. bandIndex + 1 skips the timestamp column, which makes the
            // valid range 0 to Columns.Count - 2.
            if (bandIndex < 0 || bandIndex >= vm.Columns.Count-1) return;
            vm.Columns[bandIndex+1].Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Coral);
            _onSelectColumn = false;
        }

        private void DeselectAllColumns(object grid)
        {
            var vm = grid as RadGridView;
            if(vm != null)
            {
                foreach (GridViewColumn c in vm.Columns)
                {
                    c.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }
            }
        }

        private void SelectRow(int index)
        {
            var vm = MeasurementTable.Grid;
            // Out-of-range indices are ignored; the scroll runs asynchronously with an empty
            // completion callback.
            if (index >= 0 && index < vm.Items.Count)
            {
                var item = vm.Items[index];

                vm.SelectedItem = item;

                vm.ScrollIntoViewAsync(item, fe => { });
            }
        }

        private void MeasurementTable_Loaded(object sender, RoutedEventArgs e)
        {
            // Alternating row styling is turned off. Selected rows get a Bisque background through
            // a style based on the existing RowStyle, so that style's setters still apply.
            MeasurementTable.Grid.AlternationCount = 0;
            var aStyle = new Style(typeof(GridViewRow), MeasurementTable.Grid.RowStyle);
            var aTrigger = new Trigger() { Property = RadRowItem.IsSelectedProperty, Value = true };
            aTrigger.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, System.Windows.Media.Brushes.Bisque));
            aStyle.Triggers.Add(aTrigger);
            MeasurementTable.Grid.RowStyle = aStyle;

            // Rows are filled only after the grid has loaded, because SetValues may call
            // SelectBand, which reads the grid's columns. ItemsSource is then bound to TimeHistory
            // through the DataContext.
            if (ViewModel is not null)
            {
                ViewModel.SetValues();
                MeasurementTable.Grid.SetBinding(DataControl.ItemsSourceProperty, new Binding("TimeHistory"));
            }
        }

        private void Window_Closed(object? sender, EventArgs e)
        {
            // Undoes the TableVM registration made in SetValues, so the main view model no longer
            // refers to the view model of this closed window.
            if(ViewModel?.MainVM is IsolationMainVM vm)
            {
                vm.TableVM = null;
            }
        }
    }
}
