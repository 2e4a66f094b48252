/*
 * Hosts a spectral histogram for one level plot type and keeps it bound to whichever partition is
 * active in the isolation view model. When the data context changes, the control finds the main
 * view model and subscribes to partition changes and cursor repositioning. Each partition change
 * builds the histogram once, then gives the matching plot view model a drawing callback and the
 * plot, and the view model later calls SetSpectralValues to draw. Unloaded removes these links
 * through Dispose, and Loaded restores them through Load.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.View.ScottPlott;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    public partial class LevelsPlotControl : UserControl, IDisposable
    {
        /// <summary>
        /// Selects which level type the control draws. The default is Insieme, which draws all
        /// types together and owns cursor ids 100 to 199.
        /// </summary>
        public static readonly DependencyProperty PlotTypeProperty =
            DependencyProperty.Register(nameof(PlotType),
                                         typeof(LevelsPlotEnum),
                                         typeof(LevelsPlotControl),
                                         new PropertyMetadata(LevelsPlotEnum.Insieme));

        public LevelsPlotEnum PlotType
        {
            get { return (LevelsPlotEnum)GetValue(PlotTypeProperty); }
            set { SetValue(PlotTypeProperty, value); }
        }

        /// <summary>
        /// Plot view model of the active partition whose LevelPlotType matches PlotType. It is null
        /// until a partition with plots arrives, or when no plot matches.
        /// </summary>
        private LevelsPlotVM _plotVM;
        private ScottPlotSpectralHistogram _plot;
        private CursoriCommands _comandiCursori;
        /// <summary>
        /// Lower bound of the 100-id cursor range this control reacts to. It is set from PlotType
        /// when the data context changes, and is 0 for any unmapped type.
        /// </summary>
        private int _cursorBaseIndex;

        /// <summary>
        /// The handlers are attached once here, so every Loaded/Unloaded pair reconnects and
        /// disconnects the same instance.
        /// </summary>
        public LevelsPlotControl()
        {
            InitializeComponent();
            DataContextChanged += LevelsPlotControl_DataContextChanged;
            Unloaded += (s, e) => Dispose();
            Loaded += (s, e) => Load();
        }

        public void Load()
        {
            // Runs on every Loaded, including reloads after Unloaded, and wires the existing plot
            // to the view model and the cursor commands again, which Dispose detached it from.
            OnPartitionAttivaChanged(null);
            if (_comandiCursori != null)
            {
                _comandiCursori.RiposizionaCursoreAction -= RiposizionaCursore;
                _comandiCursori.RiposizionaCursoreAction += RiposizionaCursore;
            }
            _plot?.SetTabAttivo();
            if (_plotVM != null)
            {
                _plotVM.ScottPlott = _plot;
            }
        }

        /// <summary>
        /// Repeats the detach steps of OnPartitionAttivaChanged, so the view model keeps neither
        /// this control's callback nor its plot.
        /// </summary>
        public void Dispose()
        {
            if (_plotVM != null)
            {
                _plotVM.SetSpectralValues = null;
                _plotVM.SetSpectralValuesSet.Reset();
                _plotVM.ScottPlott = null;
            }
            if (_comandiCursori != null)
            {
                _comandiCursori.RiposizionaCursoreAction -= RiposizionaCursore;
            }
            _plot?.Dispose();
        }

        /// <summary>
        /// Accepts either the main view model itself or a navigation item that wraps it. For a
        /// navigation item it uses a direct cast, so a MainVM of another type throws
        /// InvalidCastException. Any other data context yields null.
        /// </summary>
        private IsolationMainVM GetViewModel()
        {
            IsolationMainVM viewModel = null;
            if (DataContext is IsolationMainVM mainVM)
            {
                viewModel = mainVM;
            }
            else if (DataContext is AnalisiNavigationItem analisiNavigationItem)
            {
                viewModel = (IsolationMainVM)analisiNavigationItem.MainVM;
            }
            return viewModel;
        }

        /// <summary>
        /// Callback given to the plot view model. It draws nothing unless the histogram exists and
        /// an active partition is set. Bands are first filtered to the range from the partition
        /// table's first band index to its last.
        /// </summary>
        private void SetSpectralValues(List<SpectreValue> values, IEnumerable<NsCursor> cursori, double[] bands)
        {
            if (_plot != null)
            {
                if (_plotVM?.MainVM is IsolationMainVM viewModel
                    && viewModel.PartitionAttiva != null)
                {
                    _plot!.FiltraBande(viewModel.PartitionAttiva!.Levels.Table.FirstBandIndex,
                                       viewModel.PartitionAttiva!.Levels.Table.LastBandIndex,
                                       bands);
                    // Insieme draws every value. Other types keep only values whose Type equals
                    // PlotType, so Fondo draws only Fondo values.
                    if (PlotType == LevelsPlotEnum.Insieme)
                    {
                        _plot!.DrawSpectrals(values, cursori, true, true);
                    }
                    else
                    {
                        _plot!.DrawSpectrals(values.Where(v => v.Type == PlotType),
                                             cursori, true, true);
                    }
                }
            }
        }

        private void LevelsPlotControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (GetViewModel() is IsolationMainVM viewModel)
            {
                viewModel.PartitionAttivaChanged += OnPartitionAttivaChanged;
                viewModel.PartitionAttivaSet.Set();

                _comandiCursori = viewModel.TabCursori.ComandiCursori;
                // Removing the handler before adding it keeps a single subscription when the data
                // context changes more than once.
                _comandiCursori.RiposizionaCursoreAction -= RiposizionaCursore;
                _comandiCursori.RiposizionaCursoreAction += RiposizionaCursore;

                // Each type owns a block of 100 cursor ids. For example, Ricevente gets 300, so
                // cursors 300 to 399 move this plot.
                _cursorBaseIndex = PlotType switch
                {
                    LevelsPlotEnum.Insieme => 100,
                    LevelsPlotEnum.Fondo => 400,
                    LevelsPlotEnum.Sorgente => 200,
                    LevelsPlotEnum.Ricevente => 300,
                    _ => 0
                };
            }
        }

        private void RiposizionaCursore(CursorBase cursor)
        {
            // With PlotType Sorgente the base is 200. A cursor with Id 250 passes 200 <= 250 < 300
            // and is repositioned, while Id 310 is ignored.
            if (_cursorBaseIndex <= cursor.Id
                && cursor.Id < _cursorBaseIndex + 100
                && _plot != null)
            {
                _plot.PosizonaCursore(0, 1000, true);
            }
        }

        /// <summary>
        /// Load calls this with null, which works because the argument is never read. The view
        /// model is found from DataContext the same way GetViewModel does it.
        /// </summary>
        private void OnPartitionAttivaChanged(AnalisiVM analisi)
        {
            IsolationMainVM viewModel = null;
            if (DataContext is IsolationMainVM mainVM)
            {
                viewModel = mainVM;
            }
            else if (DataContext is AnalisiNavigationItem analisiNavigationItem)
            {
                viewModel = (IsolationMainVM)analisiNavigationItem.MainVM;
            }

            if (viewModel != null)
            {
                // The histogram is built once, only after the active partition has plots; later
                // partition changes keep _plot and wire the new partition's _plotVM to it.
                if (viewModel.PartitionAttiva?.Levels.Plots?.Count > 0)
                {
                    _plot ??= new ScottPlotSpectralHistogram(Plot, viewModel, PlotType);
                    // Detaches the previous partition's plot view model before switching, so it no
                    // longer calls back into this control or holds the plot.
                    if (_plotVM != null)
                    {
                        _plotVM.SetSpectralValues = null;
                        _plotVM.SetSpectralValuesSet.Reset();
                        _plotVM.ScottPlott = null;
                    }
                    // If no plot has a matching type, _plotVM stays null and nothing is drawn
                    // until a later partition provides one.
                    _plotVM = viewModel.PartitionAttiva.Levels.Plots
                                                       .FirstOrDefault(p => p.LevelPlotType == PlotType);
                    if (_plotVM != null)
                    {
                        _plotVM.SetSpectralValues = SetSpectralValues;
                        _plotVM.SetSpectralValuesSet.Set();
                        _plotVM.ScottPlott = _plot;
                    }
                }
            }
        }
    }
}
