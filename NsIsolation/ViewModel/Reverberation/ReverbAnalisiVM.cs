/*
 * Holds the reverberation analysis for either a building partition or a piece of equipment, chosen
 * by which constructor runs. In both modes one table view model is created first and then handed
 * to the decay plot and the time plot, so all three work on the same table. TableActive returns
 * whichever table exists, and other code reads the active table through it. Axis settings are
 * pushed to both plots only after both have a plotter attached, and the quality index list is
 * rebuilt from the active table whenever its visibility flag is set.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using Telerik.Windows.Data;
using MiriLia.NsModules.Interfaces;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Reverberation
{
    public class ReverbAnalisiVM : MainVMPartBase
    {
        /// <summary>
        /// Partition mode: Table is set and TableEquipment stays null, so TableActive resolves to
        /// Table.
        /// </summary>
        public ReverbAnalisiVM(IsolationMainVM mainVM, BuildingPartition partition) : base(mainVM)
        {
            Table= new ReverbTableVM(mainVM,partition);
            DecayPlot= new ReverbDecayPlotVM(mainVM, Table);
            TimePlot = new ReverbTimePlotVM(mainVM, Table);
        }
        /// <summary>
        /// Equipment mode: Table stays null, so TableActive falls back to TableEquipment.
        /// </summary>
        public ReverbAnalisiVM(IsolationMainVM mainVM, BuildingEquipment equipment, AnalisiEquipmentVM analisi) : base(mainVM)
        {
            _equipment= true;
            TableEquipment= new EquipmentReverbTableVM(mainVM,equipment, analisi);
            DecayPlot = new ReverbDecayPlotVM(mainVM, TableEquipment);
            TimePlot = new ReverbTimePlotVM(mainVM, TableEquipment);

        }
        public ReverbDecayPlotVM DecayPlot
        {
            get;set;
        }
        public ReverbTimePlotVM TimePlot
        {
            get; set;
        }
        public ReverbTableVM Table
        {
            get; set;
        }
        public EquipmentReverbTableVM TableEquipment
        {
            get;set;
        }
        /// <summary>
        /// Prefers Table whenever it is non-null, so in equipment mode this returns the equipment
        /// table typed as its ReverbTableVM base.
        /// </summary>
        public ReverbTableVM TableActive
        {
            get
            {
                return this.Table==null ? this.TableEquipment : this.Table;
            }
        }
        /// <summary>
        /// Nothing is applied unless both plotters are attached, so calling this before the views
        /// create them leaves the axes unchanged.
        /// </summary>
        public void AxisChange(AxisSettingsReverberation reverberationSettings)
        {
            if (reverberationSettings != null && this.DecayPlot.Plot!=null && this.TimePlot.Plot != null)
            {
                
                this.DecayPlot.Plot.SetAxisX(reverberationSettings.AscissaFrequenza);
                this.DecayPlot.Plot.SetAxisY(reverberationSettings.AmpiezzaTempo);
                this.TimePlot.Plot.SetAxisX(reverberationSettings.AscissaTempo);
                this.TimePlot.Plot.SetAxisY(reverberationSettings.AmpiezzadB);
                // Column visibility follows the frequency axis setting, but only in partition
                // mode, because Table is null for equipment.
                this.Table?.SetColumnsVisibility(reverberationSettings.AscissaFrequenza);
            }
        }
        private bool _equipment;
        private RadObservableCollection<NsReverberationQualityIndexResult> _qualityIndexes=new RadObservableCollection<NsReverberationQualityIndexResult>();
        public RadObservableCollection<NsReverberationQualityIndexResult> QualityIndexes
        {
            get { return this._qualityIndexes; }
            set
            {
                this._qualityIndexes = value;
                OnPropertyChanged("QualityIndexes");
            }
        }
        private bool _ShowQualityIndexes;
        public bool ShowQualityIndexes
        {
            get { return this._ShowQualityIndexes; }
            // The list is rebuilt from the active table on every assignment, whether the flag
            // turns on or off.
            set
            {
                this._ShowQualityIndexes = value;
                OnPropertyChanged("ShowQualityIndexes");
                QualityIndexes= new RadObservableCollection<NsReverberationQualityIndexResult>(this.TableActive?.GetQualityIndexes());
            }
        }
    }
    /// <summary>
    /// Groups the results of one quality index under a dictionary keyed by a double value.
    /// </summary>
    public class NsReverberationQualityIndexResult
    {
        public ReverberationQualityIndexEnum Index { get; set; }
        public Dictionary<double, ReverberationQualityIndexResult> Values { get; set; } = new Dictionary<double, ReverberationQualityIndexResult>();

        /// <summary>
        /// The dictionary passed in replaces the one created by the initializer, so Values is the
        /// caller's own reference.
        /// </summary>
        public NsReverberationQualityIndexResult(ReverberationQualityIndexEnum index, Dictionary<double, ReverberationQualityIndexResult> value)
        {
            Index = index;
            Values = value;
        }
    }
}
