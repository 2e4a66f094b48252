/*
 * Hosts the isolation module's document area, opening docked panes for partitions, equipment, unit
 * reviews, reports, measurements and processing plots on request from the main view model. When
 * the DataContext becomes an IsolationMainVM, the control hands that view model delegates to its
 * loader and lookup methods, so pane creation is driven from the view model rather than the view.
 * Each loader builds a RadPane from a named DataTemplate resource, docks it at the bottom of
 * _tabElement and links the new content to a view model. The docking layout is restored from the
 * configurator at construction and written back by SaveLayout under the same layout key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using ModuleViewModel = MiriLia.NsModules;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Logica di interazione per DocumentHostControl.xaml
    /// </summary>
    public partial class DocumentHostControl : RadSplitContainer
    {
        readonly BaseLogged _log = new BaseLogged();
        private ViewModel.UnitReviewVM _unitReviewVM;
        private ViewModel.Report.IsolationReportPreviewVM _reportVM;
        private ModuleViewModel.ViewModel.SpectralHistogramVM _spectralVM;
        /// <summary>
        /// Processing-plot panes keyed by plot id, so that showing the same plot again reuses its
        /// pane instead of creating another one.
        /// </summary>
        private Dictionary<string, RadPane> _panes =
            new Dictionary<string, RadPane>();


        public DocumentHostControl()
        {
            InitializeComponent();

            // The layout can only be restored after InitializeComponent has created _tabElement
            // and its children.
            LoadLayout();
        }

        /// <summary>
        /// Stores the layout of the first RadDocking found inside the first pane of _tabElement as
        /// XML, under the same key LoadLayout reads. Nothing is saved when there is no pane or that
        /// pane contains no RadDocking.
        /// </summary>
        public void SaveLayout()
        {
            if (_tabElement.Items?.Count > 0)
            {
                if (_tabElement.Items[0] is RadPane pane &&
                    TreeHelper.FindChildren<RadDocking>(pane)?.Count() > 0)
                {
                    var docking = TreeHelper.FindChildren<RadDocking>(pane).ToList()[0];
                    using (MemoryStream ms = new MemoryStream())
                    {
                        docking.SaveLayout(ms);
                        // RadDocking.SaveLayout leaves the stream positioned at its end, so it is
                        // rewound before the XML is read back as text.
                        ms.Seek(0, SeekOrigin.Begin);
                        string xml = new StreamReader(ms).ReadToEnd();
                        Configurator.Instance.SaveLayout(LayoutConfig.ANALISI_DOCKING, xml);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a pane for a building partition and returns the AnalisiVM bound to it. Returns
        /// null when bp is null, when the DataContext is not an IsolationMainVM, or when building
        /// the pane throws; exceptions are logged rather than rethrown.
        /// </summary>
        ViewModel.AnalisiVM? LoadPartitionView
        (BuildingPartition bp, SourcePosition sp)
        {
            ViewModel.AnalisiVM? retVal= null;
            _log.Log.Debug("Begin");
            try
            {
                if (bp != null)
                {
                    if (DataContext is ViewModel.IsolationMainVM vm)
                    {
                        RadPane pane = new RadPane
                        {
                            Header = bp.Display,
                            Content = ((DataTemplate)_tabElement
                                .FindResource("TabContentPartition")).LoadContent(),
                            Tag = bp.Id,
                            Uid = Guid.NewGuid().ToString(),
                        };
                        _tabElement.AddItem(pane, DockPosition.Bottom);

                        retVal = new ViewModel.AnalisiVM(vm, bp, sp, pane.Uid);

                        if (pane.Content is PartitionTabControl pdto)
                            pdto.ViewModel = retVal;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }
            _log.Log.Debug("End");
            return retVal;
        }

        /// <summary>
        /// Same flow as LoadPartitionView, but the pane's Uid is the equipment id rather than a new
        /// GUID, so the equipment's pane can be identified by its id.
        /// </summary>
        ViewModel.AnalisiEquipmentVM LoadEquipmentView(BuildingEquipment be)
        {
            ViewModel.AnalisiEquipmentVM? retVal = null;
            _log.Log.Debug("Begin");
            try
            {
                if (be != null)
                {
                    if (DataContext is ViewModel.IsolationMainVM vm)
                    {
                        RadPane pane = new RadPane
                        {
                            Header = be.Display,
                            Content = ((DataTemplate)_tabElement
                                .FindResource("TabContentEquipment")).LoadContent(),
                            Tag = be.Id,
                            Uid = be.Id,
                        };
                        _tabElement.AddItem(pane, DockPosition.Bottom);
                        retVal = new ViewModel.AnalisiEquipmentVM(vm, be, pane.Uid);

                        if (pane.Content is EquipmentTabControl etc)
                            etc.ViewModel = retVal;
                    }

                }
            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }
            _log.Log.Debug("End");
            return retVal;
        }

        /// <summary>
        /// Opens a review pane for an apartment and wires the review view model's close request to
        /// CloseUnitReview. The returned value is the _unitReviewVM field, so when a is null or the
        /// DataContext is not an IsolationMainVM it is whatever an earlier call left there, or null
        /// if none.
        /// </summary>
        ViewModel.UnitReviewVM? LoadUnitReview(Apartment? a)
        {
            if (a != null)
            {
                if (DataContext is ViewModel.IsolationMainVM vm)
                {
                    RadPane pane = new RadPane
                    {
                        Header = $"{a.Display} - Review",
                        Content = ((DataTemplate)_tabElement
                            .FindResource("TabContentReview")).LoadContent(),
                        Tag = a.Id,
                        Uid = System.Guid.NewGuid().ToString(),
                    };
                    _tabElement.AddItem(pane, DockPosition.Bottom);
                    _unitReviewVM = new ViewModel.UnitReviewVM(vm, a);
                    _unitReviewVM.CloseAction = CloseUnitReview;
                }
            }
            return _unitReviewVM;
        }

        /// <summary>
        /// Removes the tab item in the control's RadTabControl whose Tag text equals the reviewed
        /// unit's id; nothing happens when no tab control or matching item is found.
        /// </summary>
        void CloseUnitReview(ViewModel.UnitReviewVM vM)
        {
            var tabControl = ResourceDictionaries.Utility.GetChildOfType<RadTabControl>(this);
            if (tabControl != null)
            {
                var item = tabControl.Items
                    .OfType<RadTabItem>()
                    .FirstOrDefault(i => i.Tag?.ToString() == vM.Unit.Id);
                if (item != null)
                {
                    tabControl.Items.Remove(item);
                }
            }
        }

        /// <summary>
        /// Opens a report preview pane titled with the apartment, report and index names, and
        /// returns the _reportVM field, which keeps an earlier value when a is null or the
        /// DataContext does not match.
        /// </summary>
        ViewModel.Report.IsolationReportPreviewVM LoadReportView(Apartment? a, IBuildingReport br, IndexValues index)
        {
            if (a != null)
            {
                if (DataContext is ViewModel.IsolationMainVM vm)
                {
                    RadPane pane = new RadPane
                    {
                        Header = $"{a.Display} - {br.Display} - {index?.Name.Replace("<sub>", "").Replace("</sub>", "")}",
                        Content = ((DataTemplate)_tabElement
                            .FindResource("TabReportView")).LoadContent(),
                        Tag =  a.Id+br.Id,
                        Uid = System.Guid.NewGuid().ToString(),
                    };
                    _tabElement.AddItem(pane, DockPosition.Bottom);
                    _reportVM = new ViewModel.Report.IsolationReportPreviewVM(vm, a, br, index);
                    _reportVM.CloseAction = CloseReportPreview;
                }
            }
            return _reportVM;
        }

        /// <summary>
        /// Concatenates the two ids into the report pane tag, e.g. apartment "A1" and report "R2"
        /// give "A1R2".
        /// </summary>
        public string ReportTag(Apartment a, IBuildingReport br)
        {
            return a.Id+br.Id;
        }

        /// <summary>
        /// Rebuilds the report tag from the preview's unit and building report and removes the
        /// first tab item whose Tag text equals it.
        /// </summary>
        void CloseReportPreview(ViewModel.Report.IsolationReportPreviewVM vM)
        {
            var tabControl = ResourceDictionaries.Utility.GetChildOfType<RadTabControl>(this);
            if (tabControl != null)
            {
                string id = ReportTag(vM.Unit, vM.BuildingReport);
                var item = tabControl.Items
                    .OfType<RadTabItem>()
                    .FirstOrDefault(i => i.Tag?.ToString() == id);
                if (item != null)
                {
                    tabControl.Items.Remove(item);
                }
            }
        }

        /// <summary>
        /// Opens a measurement pane showing octave-band data and returns the spectral histogram
        /// view model created for it. The pane is tagged and docked only when the template yields a
        /// MeasurementControl; otherwise, and on null omd or a failure, the previous _spectralVM
        /// value is returned.
        /// </summary>
        ModuleViewModel.ViewModel.SpectralHistogramVM? LoadMeasurementView(OctaveMeasureDoc omd,
            Model.SpectreValue values)
        {
            _log.Log.Debug("Begin");
            try
            {
                if (omd != null)
                {
                    if (DataContext is ViewModel.IsolationMainVM vm)
                    {
                        RadPane pane = new RadPane
                        {
                            Header = omd.CloudLabel,
                            Content = ((DataTemplate)_tabElement
                                .FindResource("TabMeasurementView")).LoadContent(),
                        };
                        if (pane.Content is MeasurementControl mc)
                        {
                            pane.Tag = omd.Id;
                            pane.Uid = System.Guid.NewGuid().ToString();
                            _tabElement.AddItem(pane, DockPosition.Bottom);
                            
                            _spectralVM = new ModuleViewModel.ViewModel.SpectralHistogramVM
                                (vm, ModulesEnum.NS_ISOLATION)
                            {
                                MeasureDoc = omd,
                                Bands = omd.bands,
                            };

                            // The control receives the document, the spectrum values and the
                            // histogram view model, which is set up for the isolation module with
                            // the document's bands.
                            mc.Tag = omd;
                            mc.Values = values;
                            mc.SpectralVM = _spectralVM;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }
            _log.Log.Debug("End");
            return _spectralVM;
        }

        /// <summary>
        /// Shows a measurement in a processing plot pane, reusing the pane cached for plot.Id. A
        /// new pane is created, docked and cached only on the first request for that plot. A cached
        /// pane no longer in any pane group is docked again, and a hidden one is made visible.
        /// </summary>
        void LoadProcessingView(Model.NsMisuraView misura, ModuleViewModel.ViewModel.PlotVM plot, bool show)
        {
            _log.Log.Debug("Begin");
            try
            {
                if (DataContext is ViewModel.IsolationMainVM vm)
                {
                    RadPane? pane = _panes.GetValueOrNull(plot.Id);
                    if (pane == null)
                    {
                        pane = new RadPane
                        {
                            Header = plot.Title,
                            Uid = plot.Id,
                            Content = ((DataTemplate)_tabElement
                            .FindResource("TabProcessingView")).LoadContent(),
                            Tag = misura.Misura!.Id,
                        };
                        pane.Uid = System.Guid.NewGuid().ToString();
                        _tabElement.AddItem(pane, DockPosition.Bottom);

                        // Add is reached only when the lookup found nothing, so the key is not
                        // already present.
                        _panes.Add(plot.Id, pane);

                        if (plot is ViewModel.IsolationPlotVM iplot)
                            iplot.CloseAction = this.ClosePlot;
                    }
                    else if (pane.PaneGroup == null)
                    {
                        _tabElement.AddItem(pane, DockPosition.Bottom);
                    }
                    else if (pane.IsHidden)
                    {
                        pane.IsHidden = false;
                    }
                    
                    // Runs on every call, new or reused pane, so the plot always shows the
                    // measurement and cursors passed this time.
                    if(pane.Content is ProcessingPlotControl ppc)
                    {
                        ppc.MisuraView = misura;
                        // Copies the cursor list, putting a new empty Db.Cursor in place of any
                        // entry whose Internal object is not a Db.Cursor, so the list keeps one
                        // entry per cursor in the tab.
                        ppc.Cursors = new List<Db.Cursor>(vm.TabCursori.Cursori
                            .Select(c => c.Internal as Db.Cursor ?? new Db.Cursor()));
                        ppc.ShowMeasurement(misura, show);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }
            _log.Log.Debug("End");
        }

        /// <summary>
        /// Removes the tab item whose Tag text equals the plot id; LoadProcessingSpectralView sets
        /// a pane's Tag to that id so this lookup can find it.
        /// </summary>
        void ClosePlot(ViewModel.IsolationPlotVM vM)
        {
            var tabControl = ResourceDictionaries.Utility.GetChildOfType<RadTabControl>(this);
            if (tabControl != null)
            {
                var item = tabControl.Items
                    .OfType<RadTabItem>()
                    .FirstOrDefault(i => i.Tag?.ToString() == vM.PlotId);
                if (item != null)
                {
                    tabControl.Items.Remove(item);
                }
            }
        }

        /// <summary>
        /// Opens a new spectral processing pane on each call, with no caching. A measurement whose
        /// main time history has exactly one entry gets the globals view; any other count, or a
        /// null history, gets the full spectral view.
        /// </summary>
        void LoadProcessingSpectralView(Model.NsMisuraView misura, ModuleViewModel.ViewModel.PlotVM plot)
        {
            _log.Log.Debug("Begin");
            try
            {
                if (DataContext is ViewModel.IsolationMainVM vm)
                {
                    RadPane pane = new RadPane
                    {
                        Header = plot.Title
                    };
                    if (misura.Misura.MainTimeHistory?.Count == 1)
                    {
                        pane.Content = ((DataTemplate)_tabElement
                            .FindResource("TabProcessingSpectralGlobalsView")).LoadContent();
                    }
                    else
                    {
                        pane.Content = ((DataTemplate)_tabElement
                            .FindResource("TabProcessingSpectralView")).LoadContent();
                    }

                    // The pane is docked only when the template produced one of the two expected
                    // controls, and each control receives the measurement.
                    if (pane.Content is ProcessingPlotSpectralControl ppc)
                    {
                        _tabElement.AddItem(pane, DockPosition.Bottom);
                        ppc.Misura = misura.Misura;
                    }
                    else if (pane.Content is ProcessingPlotSpectralGlobalsControl ppgc)
                    {
                        ppgc.Misura = misura.Misura;
                        _tabElement.AddItem(pane, DockPosition.Bottom);
                    }

                    if (plot is ViewModel.IsolationPlotVM iplot)
                    {
                        pane.Tag = iplot.PlotId;
                        iplot.CloseAction = this.ClosePlot;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Log.Error(ex);
            }
            _log.Log.Debug("End");
        }

        /// <summary>
        /// Restores the saved docking layout into the first RadDocking inside the first pane, if
        /// one exists and a non-empty layout was stored under the key SaveLayout uses.
        /// </summary>
        void LoadLayout()
        {
            if (_tabElement.Items?.Count > 0)
            {
                if (_tabElement.Items[0] is RadPane pane && 
                    TreeHelper.FindChildren<RadDocking>(pane)?.Count() > 0)
                {
                    var docking = TreeHelper.FindChildren<RadDocking>(pane).ToList()[0];
                    string xml = Configurator.Instance.LoadLayout(LayoutConfig.ANALISI_DOCKING);
                    if (!string.IsNullOrEmpty(xml))
                    {
                        // The stored text is encoded as UTF-8 bytes to give RadDocking a stream to
                        // read from.
                        using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                        {
                            stream.Seek(0, SeekOrigin.Begin);
                            docking.LoadLayout(stream);
                        }
                    }                   
                }
            }
        }

        /// <summary>
        /// Returns the Uid of the pane at the given index among the RadPane descendants of
        /// _tabElement, or an empty string when the index is beyond the last pane; with two panes,
        /// index 2 gives an empty string.
        /// </summary>
        private string GetPaneId(int index)
        {
            string retVal = string.Empty;
            var panes = _tabElement.ChildrenOfType<RadPane>();
            if (panes != null && panes.Count() > index)
                retVal = panes.ElementAtOrDefault(index)?.Uid ?? string.Empty;

            return retVal;
        }

        /// <summary>
        /// Returns the position among the RadPane descendants of _tabElement of the first pane
        /// matching id, or -1 when none matches. A string id is matched against each pane's Tag
        /// text first; if that finds nothing, a string and IndexEnum tuple is compared with each
        /// pane's Tag as a tuple.
        /// </summary>
        private int GetPanePosition(Object id)
        {
            int retVal = -1;
            var panes = _tabElement.ChildrenOfType<RadPane>();
            if(panes != null && panes.Count() > 0)
            {
                RadPane? ap = null;
                if (id is string syd)
                    ap = panes.FirstOrDefault(p => p.Tag?.ToString() == syd);
                
                if(ap == null)
                {
                    if (id is Tuple<string, IndexEnum> sti)
                        ap = panes.FirstOrDefault(p => p.Tag as Tuple<string, IndexEnum> == sti);
                }
                

                if (ap != null)
                {
                    retVal = panes.ToList().IndexOf(ap);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Wires the loader and lookup methods into the view model each time the DataContext
        /// changes to an IsolationMainVM; any other DataContext leaves the delegates unset by this
        /// control.
        /// </summary>
        private void RadSplitContainer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(DataContext is ViewModel.IsolationMainVM vm)
            {
                vm.LoadPartitionView = this.LoadPartitionView;
                vm.LoadEquipmentView = this.LoadEquipmentView;
                vm.LoadUnitReviewView = this.LoadUnitReview;
                vm.LoadReportView = this.LoadReportView;
                vm.GetPaneId = this.GetPaneId;
                vm.GetPanePosition = GetPanePosition;
                vm.LoadMeasurementView = LoadMeasurementView;
                vm.ProcessingTab.ShowMeasurementSpectralAction = LoadProcessingSpectralView;
                vm.ProcessingTab.ShowMeasurementAction = LoadProcessingView;
            }
        }
    }
}
