/*
 * PercentiliView is a bindable grid row holding a percentile Level, its Value and a read-only flag
 * for the value column. PercentiliGridVM exposes a collection of these rows over an
 * AnalisiStatisticaResult. Selecting a row moves the cursors of the active statistics vista's
 * first plotter to that row's level and value. The cell-edit-ended command first copies an already
 * computed entry into the edited row. Then, when a series is available, it computes missing
 * entries for the rows and writes every row's value back into Statistica.Percentili.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;
using MiriLia.NsUtility.Extensions;
using System.Collections.ObjectModel;

namespace MiriLia.NsModules.ViewModel
{
    public class PercentiliView : ViewModelBase
    {
        /// <summary>
        /// The value column starts locked; the edit command unlocks and relocks it around each row
        /// update.
        /// </summary>
        private bool _colValueReadOnly = true;
        private double _Level;
        public double Level { get => _Level; set
            {
                _Level = value;
                OnPropertyChanged();
            }
        }
        private double _value;
        public double Value { get => _value; set
            {
                _value = value;
                OnPropertyChanged();
            }
        }
        public string IdStatistica { get; set; }
        public bool ColValueReadOnly { get => _colValueReadOnly; set
            {
                _colValueReadOnly = value;
                OnPropertyChanged();
            } 
        }
    }
    public class PercentiliGridVM : MainVMPartBase
    {
        public PercentiliGridVM(MainWindowViewModel? mainVM = null) : base(mainVM)
        {
            
        }
        public AnalisiStatisticaResult? Statistica { get; set; }
        private ObservableCollection<PercentiliView> _percentili = [];
        public ObservableCollection<PercentiliView> Percentili { get => _percentili; set
            {
                _percentili = value;
                OnPropertyChanged();
            }
        }
        private int _percentiliGridRowHeight = 100;
        public int PercentiliGridRowHeight
        {
            get => _percentiliGridRowHeight; set
            {
                _percentiliGridRowHeight = value;
                OnPropertyChanged();
            }
        }
        
        private PercentiliView? _percentileSelected = null;
        private RelayCommand? _PercentiliCellEditEndedCommand = null;

        public PercentiliView? PercentileSelected { get => _percentileSelected; set
            {
                _percentileSelected = value;
                OnPropertyChanged();
                // Cursor sync happens only when the active vista is an NsVistaStatistica with at
                // least one plotter; otherwise the selection just notifies.
                NsVistaStatistica? vista = MainVM?.VistaAttiva2 as NsVistaStatistica;
                if (vista != null && _percentileSelected != null)
                {
                    if (vista.Plotters?.Count > 0)
                    {
                        // Both cursors go on the first plotter at index 0: the level with the flag
                        // true, the value with false.
                        vista.Plotters[0].PosizonaCursore(0, _percentileSelected.Level, true, "", true, true);
                        vista.Plotters[0].PosizonaCursore(0, _percentileSelected.Value, false, "", true, true);
                    }
                }
            }
        }

        public RelayCommand PercentiliCellEditEndedCommand
        {
            get
            {
                if (_PercentiliCellEditEndedCommand== null)
                {
                    // Created once on first access; its can-execute always returns true.
                    _PercentiliCellEditEndedCommand = new RelayCommand(PercentiliCellEditEndedCommand_Execute, (obj) =>  { return true; });
                }
                return _PercentiliCellEditEndedCommand;
            }
        }

        private void PercentiliCellEditEndedCommand_Execute(object? obj)
        {
            try
            {
                // The direct copy runs only if Entries holds at least one non-zero value; with
                // Statistica or Entries null the comparison is false and the step is skipped.
                if (Statistica?.Entries?.Values?.Where(v => v != 0).Count() > 0)
                {
                    if (obj is PercentiliView percentile)
                    {
                        // Aggiorno il valore
                        decimal livello = Convert.ToDecimal(percentile.Level);
                        // 30/01/2024 - Non posso modificare un percentile che non ha una statistica e valori calcolati
                        if (Statistica.Entries.ContainsKey(livello))
                        {
                            // Only levels already present in Entries are copied, since the double
                            // level is converted to a decimal key; other rows are left to the pass
                            // below.
                            percentile.Value = Statistica.Entries[livello];
                            // Keys are the level truncated to int, so 95.5 and 95 share a key.
                            Statistica.Percentili[(int)percentile.Level] = percentile.Value;
                        }
                    }

                }
                if (MainVM != null)
                {
                    if (Statistica?.Serie?.Count > 0 || Statistica?.ProbabilitàCumulativa?.Serie?.Count > 0)
                    {
                        // Serie is used whenever it is non-null, even if empty; only a null Serie
                        // falls back to the cumulative probability series.
                        double[] sortedSerie = TimeHistory.SortTimeHistories2(Statistica.Serie ?? Statistica.ProbabilitàCumulativa.Serie);
                        foreach (PercentiliView perc in Percentili)
                        {
                            perc.ColValueReadOnly = false;
                            // Rows at level 0 skip computation but still write their current Value
                            // into Percentili[0].
                            if (perc.Level != 0)
                            {
                                // Without a positive ClassRange nothing is computed and each row
                                // keeps its existing value.
                                if (Statistica?.ProbabilitàCumulativa?.ClassRange > 0)
                                {
                                    decimal livello = Convert.ToDecimal(perc.Level);
                                    if (!Statistica.Entries.ContainsKey(livello))
                                    {
                                        // A missing level, say 95, is computed once from the
                                        // sorted series and cached in Entries, so later edits
                                        // reuse the cached value.
                                        Statistica.Entries.Add(livello, Analisi.SingoloPercentile(Statistica.ProbabilitàCumulativa.ClassRange, Statistica.ProbabilitàCumulativa, livello, sortedSerie));
                                    }
                                    perc.Value = Statistica.Entries[livello];
                                }
                            }
                            perc.ColValueReadOnly = true;
                            // Every row, computed or not, writes its value back into Percentili.
                            Statistica.Percentili[(int)perc.Level] = perc.Value;
                        }
                        OnPropertyChanged("Percentili");
                    }
                }
                // Raised on every run, so the grid refreshes even when no series was available.
                OnPropertyChanged("Percentili");

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, leaving rows and Percentili as far as they
                // were updated.
                Log.Error(ex);
            }
        }
    }
}
