/*
 * Turns a TimeHistory into the rows of a measurement table window and keeps that table in step
 * with the isolation main view model. When the main view model is an IsolationMainVM, the
 * constructor hooks the reverberation table's callbacks: a band change highlights a column, and a
 * new detail selection reloads the rows. SetValues publishes the rows and registers this instance
 * as TableVM. The window reaches these through SelectBand, SetRowAction and CloseAction.
 */
using MiriLia.NsModules;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using Telerik.Windows.Controls;
using System.Collections.ObjectModel;

namespace MiriLia.NsEnvironment.ViewModel
{
    public class MeasurementTableVM: PlotTableVM
    {
        private TimeHistory _th;
        private string _title;

        public MeasurementTableVM(MainWindowViewModel mainVM, TimeHistory th, IEnumerable<BandWithName> bands, string measurementName)
            :base(mainVM)
        {
            _th = th;
            Title = measurementName;
            // The headers are one timestamp label followed by one entry per band, in the order the
            // bands are enumerated; the view binds header k (k ≥ 1) to cell Values[k-1].
            List<string> headers = new List<string>() { Utility.LoadString("TimeStampColumnLabel") };
            headers.AddRange(bands.Select(b => b.Display));
            Headers = headers;
            if(MainVM is IsolationMainVM vm)
            {
                if(vm.PartitionAttiva?.Reverberation?.Table != null)
                {
                    // Plain assignment replaces any callback already set, so the reverberation
                    // table notifies only the most recently constructed MeasurementTableVM.
                    vm.PartitionAttiva.Reverberation.Table.BandSelectedChanged = () =>
                    {
                        SelectBand?.Invoke(vm.PartitionAttiva.Reverberation.Table.BandSelected);
                    };
                    // Uses the lambda's own th and measurementName, not the constructor's, then
                    // rebuilds every row from the new history.
                    vm.PartitionAttiva.Reverberation.Table.DetailSelectedChanged = (th, measurementName) =>
                    {
                        Title = measurementName;
                        _th = th;
                        SetValues();
                    };
                }
            }
        }

        public PlotTableVM PlotTable
        {
            get { return this; }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Writes values into the grid after it has been built
        /// </summary>
        public void SetValues()
        {
            TimeHistory.Clear();
            List<NsTablePlot> data = new List<NsTablePlot>();
            for (int i = 0; i < _th.Timestamps.Length; i++)
            {
                NsTablePlot row = new NsTablePlot()
                {
                    TimeStamp = _th.Timestamps[i],
                    Values = new List<TablePlotCell>(),
                };
                if (_th.IsSingleValueSignal)
                {
                    TablePlotCell tpc = new TablePlotCell();
                    tpc.CellValue.Add(_th.Values[i][0]);
                    row.Values.Add(tpc);
                }
                else //value is an array => frequency indexed
                {
                    int start = 0;
                    if (MainVM is IsolationMainVM vm  )
                    {
                        // A missing partition or active table gives null, which becomes 0, and an
                        // index above the row length is reset to 0. An index equal to the length
                        // leaves the row with only its timestamp. For example, 10 values with
                        // start 3 give 7 cells, Values[3] to Values[9].
                        int? n = vm.PartitionAttiva?.Reverberation.TableActive?.GetFirstBandIndex(_th.Id);
                        start = n.GetValueOrDefault();
                        if (start < 0 || start > _th.Values[i].Length)
                        {
                            start = 0;
                        }
                    }
                    for (int v = start; v < _th.Values[i].Length; v++)
                    {
                        TablePlotCell tpc = new TablePlotCell();
                        tpc.CellValue.Add(_th.Values[i][v]);
                        row.Values.Add(tpc);
                    }
                }
                data.Add(row);
            }
            ObservableCollection<NsTablePlot> oc = new ObservableCollection<NsTablePlot>();
            foreach(NsTablePlot row in data)
            {
                oc.Add(row);
            }
            TimeHistory = oc;
            if (MainVM is IsolationMainVM vm2)
            {
                // This instance becomes TableVM only when a band is selected; the window's Closed
                // handler clears it again.
                if(vm2.PartitionAttiva?.Reverberation?.Table?.BandSelected != null)
                {
                    SelectBand?.Invoke(vm2.PartitionAttiva.Reverberation.Table.BandSelected);
                    vm2.TableVM = this;
                }
            }
        }

        public Action<int> SelectBand
        {
            get; set;
        }

        /// <summary>
        /// Scans every row for the timestamp closest to ts in absolute ticks; because of the strict
        /// comparison, a tie keeps the earlier row. For example, with rows at 10:00:00 and
        /// 10:00:02, ts 10:00:01 is one second from each, so row 0 is chosen.
        /// </summary>
        public void SetRow(DateTime ts)
        {
            if (TimeHistory.Count == 0) return;
            int i = 0;
            Int64 dt = Int64.MaxValue;
            for (int j = 0; j < TimeHistory.Count; j++)
            {
                Int64 ts2 = Math.Abs((TimeHistory[j].TimeStamp - ts).Ticks);
                if (ts2 < dt)
                {
                    dt = ts2;
                    i = j;
                }
            }
            SetRowAction?.Invoke(i);
        }

        /// <summary>
        /// Both actions default to empty lambdas, so invoking them before the view assigns its own
        /// has no effect.
        /// </summary>
        public Action<int> SetRowAction { get; set; } = index => { };
        public Action CloseAction { get; set; } = () => { };

        public void Close()
        {
            CloseAction?.Invoke();
        }
    }
}
