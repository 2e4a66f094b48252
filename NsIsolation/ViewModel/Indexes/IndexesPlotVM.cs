/*
 * Holds the state behind the spectral index plot: which reference curves are visible, the selected
 * index, partition and position, and a command that recomputes the active partition's indexes. The
 * visibility choice lives in one ReferenceViewEnum value, and the two bool properties set or clear
 * single bits through it, so each real change reaches the plotter when one is attached. Filling
 * the plot goes through InitPlot, which hands this view model to the table so the table can draw
 * into Plot once its rows are built.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System.Linq;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Indexes
{
    public class IndexesPlotVM : SpectralVMBase
    {
        public IndexesPlotVM(IsolationMainVM mainVM, IndexElement? index = null, IBuildingReport? partition = null, SourcePosition? pos = null) : base(mainVM)
        {
            // Starts with the third-octave band list; the table's UpdatePlot replaces it with the
            // bands of the measured row after each draw.
            Bands = OctaveMeasureDoc.GetThirdBands().ToList();
            Index = index;
            Partition = partition;
            Position = pos;
        }

        public IPlotterSpectralIndex? Plot { get; set; }

        public ReferenceViewEnum ViewShiftedReference
        {
            get => _viewShiftedReference;
            set
            {
                if (_viewShiftedReference != value)
                {
                    _viewShiftedReference = value;
                    OnPropertyChanged(nameof(ViewShiftedReference));
                    // Runs only on a real change and does nothing while no plotter is attached, so
                    // the flags can be set before Plot exists.
                    Plot?.ShowReference(_viewShiftedReference);
                }
            }
        }

        public bool ShowShiftedReference
        {
            get
            {
                return ((ViewShiftedReference & ReferenceViewEnum.ShiftedReference) == ReferenceViewEnum.ShiftedReference);
            }
            set
            {
                // Both branches go through the ViewShiftedReference setter, so the plotter is told
                // too; the notification below is raised even when the bit was already in that
                // state.
                if (value)
                    ViewShiftedReference |= ReferenceViewEnum.ShiftedReference;
                else
                    ViewShiftedReference &= ~ReferenceViewEnum.ShiftedReference;
                OnPropertyChanged(nameof(ShowShiftedReference));
            }
        }
        public bool ShowReference
        {
            get
            {
                return ((ViewShiftedReference & ReferenceViewEnum.Reference) == ReferenceViewEnum.Reference);
            }
            set
            {
                if (value)
                    ViewShiftedReference |= ReferenceViewEnum.Reference;
                else
                    ViewShiftedReference &= ~ReferenceViewEnum.Reference;
                OnPropertyChanged(nameof(ShowReference));
            }
        }

        public IndexElement? Index { get; set; }
        public IBuildingReport? Partition { get; set; }
        public SourcePosition? Position { get; set; }

        public void InitPlot(IndexElement index, SourcePosition position, IndexesTableVM table)
        {
            table.InitTable(index, position, this);
        }
        
        public RelayCommand RecalculateIndexesCommand
        {
            get
            {

                // Built on first read and reused afterwards, so every binding shares one command
                // instance.
                if (_recalculateIndexCommand == null)
                {
                    _recalculateIndexCommand = new RelayCommand(RecalculateIndexesCommand_Execute, RecalculateIndexesCommand_CanExecute);
                }
                return _recalculateIndexCommand;
            }

        }
        private RelayCommand? _recalculateIndexCommand;
        private void RecalculateIndexesCommand_Execute(object obj)
        {
            // Does nothing unless the main view model is an IsolationMainVM with both an active
            // partition and an open project; after the recomputation the project is marked
            // Changed.
            if (this.MainVM is IsolationMainVM mainVM && mainVM.PartitionAttiva != null && mainVM.CurrentProject != null)
            {
                mainVM.PartitionAttiva.Indexes.InizializzaIndici(initLevelsTable: true);
                mainVM.CurrentProject.Status = ModifyStatus.Changed;
            }
        }
        private bool RecalculateIndexesCommand_CanExecute(object obj)
        {
            return true;
        }
        /// <summary>
        /// Starts with only the shifted-reference bit, so ShowShiftedReference reads true before
        /// any user choice.
        /// </summary>
        private ReferenceViewEnum _viewShiftedReference = ReferenceViewEnum.ShiftedReference;
    }
}
