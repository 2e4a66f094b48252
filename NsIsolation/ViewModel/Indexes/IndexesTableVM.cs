/*
 * Builds the rows of the index table for a selected index and source position and hands them to
 * the index plot. InitTable takes the measured band values, then adds the reference curve, the
 * reference shifted against the measurement and, when the bands line up, the deviation row, in
 * that order, so the ROW_ constants address them by position. Along the way it writes the
 * single-number rating and its adaptation terms into the active partition's global indexes.
 * TableChanged listeners run after each rebuild, and UpdatePlot then draws every row.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Indexes
{
    public class IndexesTableVM(IsolationMainVM mainVM, BuildingPartition bp) : BaseTableVM(mainVM, bp)
    {
        public RadObservableCollection<IndexSpectreValue> TableBase { get; set; } = new RadObservableCollection<IndexSpectreValue>();
        public double[] Bands { get; set; } = Array.Empty<double>();
        public bool UseOctave { get; set; }

        /// <summary>
        /// Re-entrancy guard: a call to InitTable made while another is running returns at once
        /// instead of clearing the rows being built.
        /// </summary>
        private bool _onInitTable;
        public List<Action<IndexesTableVM>> TableChanged { get; set; } = new List<Action<IndexesTableVM>>();

        /// <summary>
        /// Positions of the rows in TableBase as InitTable adds them; ROW_DEVIANCE exists only when
        /// the deviation row was produced.
        /// </summary>
        public const int ROW_INDEX = 0;
        public const int ROW_REFERENCE = 1;
        public const int ROW_SHIFTEDREFERENCE = 2;
        public const int ROW_DEVIANCE = 3;


        public void InitTable(IndexElement indiceSelected, SourcePosition posizioneSelected, IndexesPlotVM? plot = null)
        {
            Log.Debug("Begin");
            if (_onInitTable)
                return;
            _onInitTable = true;
            try
            {
                var indexIsHindex = indiceSelected.Index.ToNoiseType() == NoiseType.Hindex;
                var favOverReference = indexIsHindex;
                // A total position reads the partition's own indexes, any other position its own;
                // UseOctave then picks octave or third-octave values from either.
                var idxPos = posizioneSelected.IsTotal ? UseOctave ? Partition.IndexesOct : Partition.Indexes : UseOctave ? posizioneSelected.IndexesOct : posizioneSelected.Indexes;
                // Dropping non-finite values shortens the array, so the length check below fails
                // and the table stays empty whenever any band was NaN or infinite.
                var index = GetIndex(indiceSelected, idxPos).Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToArray();

                TableBase.Clear();
                // With too few values or no analysis the table stays cleared, yet listeners still
                // run, and UpdatePlot draws nothing because it needs at least one row.
                if (index?.Count() >= idxPos.Bands.Length && Analisi.AnalisiIsolamento != null)
                {
                    SpectreValue sp = new SpectreValue(LevelsPlotEnum.Index, idxPos.Bands, index, LevelsPlotEnum.Index.ToString(), null);
                    sp.Header = indiceSelected.FullName;
                    TableBase.Add(new IndexSpectreValue(indiceSelected.FullName, sp));
                    Bands = idxPos.Bands;

                    // More than five bands counts as thirds: a five-band set is treated as
                    // octaves, a sixteen-band set as thirds. This choice drives the reference
                    // column, the deviation limit and the 5 dB correction below.
                    bool isThird = idxPos.Bands.Length > 5;
                    var input = Facility.GetValuesWithBands(idxPos.Bands, index);
                    var referencePerBands = Configurator.GetReferenceByIndex(indiceSelected.Index, Bands);
                    // Reference values follow the dictionary's order while the band list follows
                    // idxPos.Bands, so the two pair up only when both list the same frequencies in
                    // the same order.
                    var reference = referencePerBands.Values.Select(v => isThird ? v.Third : v.Octave).ToArray();

                    // Keeps only measured bands that have a reference value; the deviation step
                    // needs this list to be as long as the measured array.
                    var bands = idxPos.Bands.Where(b => referencePerBands.ContainsKey(b)).ToArray();
                    sp = new SpectreValue(LevelsPlotEnum.Reference, bands, reference, LevelsPlotEnum.Reference.ToString(), null);
                    TableBase.Add(new IndexSpectreValue(Utility.LoadString(KeysIsolation.IndexesRowReferenceHeader), sp));
                    double valueShiftedReference;
                    // This shifts the reference curve against the measured input. The limit of
                    // unfavourable deviations (ISO 717: 32 dB in thirds, 10 dB in octaves) and
                    // favOverReference are passed to the shift routine, and the rating comes back
                    // through valueShiftedReference.
                    var shiftedReference = Analisi.AnalisiIsolamento.ReferencePlot(out valueShiftedReference, input, referencePerBands, isThird, isThird ? 32 : 10, favOverReference);
                    var bandsShifted = bands.Where(b => shiftedReference.ContainsKey(b)).ToArray();
                    sp = new SpectreValue(LevelsPlotEnum.ShiftedReference, bandsShifted, shiftedReference.Values.ToArray(), LevelsPlotEnum.ShiftedReference.ToString(), null);
                    TableBase.Add(new IndexSpectreValue(Utility.LoadString(KeysIsolation.IndexesRowShiftedReferenceHeader), sp));

                    // Passing indexIsHindex makes the deviation sum count values above the curve
                    // for the H index and values below it otherwise.
                    var (deviantSpectre, sumDeviant) = GetDeviantSpectre(bands, shiftedReference, index, indexIsHindex);
                    if(deviantSpectre != null )
                    {
                        TableBase.Add(new IndexSpectreValue(Utility.LoadString(KeysIsolation.IndexesRowDevianceHeader), deviantSpectre, sumDeviant));
                    }

                    if (MainVM.PartitionAttiva != null)
                    {
                        // The rating is the shifted reference read at the analysis' reference
                        // frequency; row 2 always exists here, since the three rows above are
                        // added unconditionally.
                        MainVM.PartitionAttiva.Indexes.Global.IndexValue = TableBase[ROW_SHIFTEDREFERENCE].Value.Values[Analisi.AnalisiIsolamento.ReferenceFrequency];
                        // ISO 717-2 reads an octave curve at 500 Hz less 5 dB.
                        if (indexIsHindex && !isThird)
                            MainVM.PartitionAttiva.Indexes.Global.IndexValue -= 5;
                        // Each adaptation term is added to the rating to give the combined value.
                        // The two booleans choose the extended low band (50 Hz) and the extended
                        // high band (5000 Hz).
                        // CI of ISO 717-2 sums the levels up to 2500 Hz, as the unit review and the report take it.
                        var cValue = Analisi.AnalisiIsolamento.C1(MainVM.PartitionAttiva.Indexes.Global.IndexValue, indexIsHindex ? input.Where(b => b.Key <= 2500).ToDictionary() : input, referencePerBands, isThird, false, false, indexIsHindex);
                        var cValue_50_3150 = Analisi.AnalisiIsolamento.C1(MainVM.PartitionAttiva.Indexes.Global.IndexValue, input, referencePerBands, isThird, true, false, indexIsHindex);
                        var ctr_50_5000 = Analisi.AnalisiIsolamento.C1(MainVM.PartitionAttiva.Indexes.Global.IndexValue, input, referencePerBands, isThird, true, true, indexIsHindex);
                        var ctr_100_5000 = Analisi.AnalisiIsolamento.C1(MainVM.PartitionAttiva.Indexes.Global.IndexValue, input, referencePerBands, isThird, false, true, indexIsHindex);
                        // These stay 0 for the H index, and the Ctr fields below are then left
                        // untouched, keeping whatever values they held before.
                        double ctrValue = 0, ctrValue_50_3150 = 0, ctrValue_50_5000 = 0, ctrValue_100_3150 = 0;
                        if (!indexIsHindex)
                        {
                             ctrValue = Analisi.AnalisiIsolamento.C2(MainVM.PartitionAttiva.Indexes.Global.IndexValue, input, referencePerBands, isThird, false, false, false);
                             ctrValue_50_3150 = Analisi.AnalisiIsolamento.C2(MainVM.PartitionAttiva.Indexes.Global.IndexValue, input, referencePerBands, isThird, true, false, false);
                             ctrValue_50_5000 = Analisi.AnalisiIsolamento.C2(MainVM.PartitionAttiva.Indexes.Global.IndexValue, input, referencePerBands, isThird, true, true, false);
                            ctrValue_100_3150 = Analisi.AnalisiIsolamento.C2(MainVM.PartitionAttiva.Indexes.Global.IndexValue, input, referencePerBands, isThird, false, true, false);
                        }
                        // The C1 terms go into the C fields (the 100-5000 one into C_100_3150,
                        // the only C field that starts at 100 Hz); the C2 terms below into the Ctr fields.
                        MainVM.PartitionAttiva.Indexes.Global.IndexValueC = MainVM.PartitionAttiva.Indexes.Global.IndexValue + cValue;
                        MainVM.PartitionAttiva.Indexes.Global.IndexValueC_50_3150 = MainVM.PartitionAttiva.Indexes.Global.IndexValue + cValue_50_3150;
                        MainVM.PartitionAttiva.Indexes.Global.IndexValueC_50_5000 = MainVM.PartitionAttiva.Indexes.Global.IndexValue + ctr_50_5000;
                        MainVM.PartitionAttiva.Indexes.Global.IndexValueC_100_3150 = MainVM.PartitionAttiva.Indexes.Global.IndexValue + ctr_100_5000;
                        if (!indexIsHindex)
                        {
                            MainVM.PartitionAttiva.Indexes.Global.IndexValueCtr = MainVM.PartitionAttiva.Indexes.Global.IndexValue + ctrValue;
                            MainVM.PartitionAttiva.Indexes.Global.IndexValueCtr_50_3150 = MainVM.PartitionAttiva.Indexes.Global.IndexValue + ctrValue_50_3150;
                            MainVM.PartitionAttiva.Indexes.Global.IndexValueCtr_50_5000 = MainVM.PartitionAttiva.Indexes.Global.IndexValue + ctrValue_50_5000;
                            MainVM.PartitionAttiva.Indexes.Global.IndexValueCtr_100_5000 = MainVM.PartitionAttiva.Indexes.Global.IndexValue + ctrValue_100_3150;
                        }
                    }
                }

                
                // Each listener receives this table after the rows are rebuilt, in the order they
                // were registered.
                TableChanged.ForEach(tc => tc.Invoke(this));
                UpdatePlot(plot);
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            // Cleared after the try/catch, so an exception, which is logged and swallowed, does
            // not leave the guard set and block later calls; listeners and the plot update are
            // skipped if it is thrown before them.
            _onInitTable = false;
            Log.Debug("End");
        }

        public virtual void UpdatePlot(IndexesPlotVM? plotIndexes)
        {
            // Falls back to the active partition's plot view model when no plot is passed; without
            // a plotter, or with an empty table, nothing is drawn.
            var tmp = plotIndexes ?? MainVM.PartitionAttiva?.Indexes.Plot;
            if (tmp?.Plot != null)
            {
                if (TableBase?.Count > 0)
                {
                    // The plot's band list comes from the measured row, which always sits first.
                    tmp.Bands = TableBase.First().Value.Values.Keys.ToList();
                    if (tmp.Index != null)
                        tmp.Plot.Index = tmp.Index.Index;
                    tmp.Plot.DrawSpectrals(TableBase.Select(t=>t.Value), null, true, true);
                    // Set only after an actual draw, so IndexPlotDrawn marks a completed drawing
                    // of the rows.
                    MainVM?.IndexPlotDrawn.Set();
                }
            }
        }

        /// <summary>
        /// Looks the index up by its own key first and then by its class key; with neither present
        /// it returns an empty array, which fails the length check in InitTable.
        /// </summary>
        double[] GetIndex(IndexElement indiceSelected, IndexesValues indexes)
        {
            double[] index = Array.Empty<double>();
            if (indexes.Values.ContainsKey(indiceSelected.Index))
                index = indexes.Values[indiceSelected.Index].ValuesPerBand;
            else
            {
                var ik = indiceSelected.Index.ToClassKey();
                if (indexes.Values.ContainsKey(ik))
                {
                    index = indexes.Values[ik].ValuesPerBand;
                }
            }
            return index;
        }

        private (SpectreValue? spectre, double sumDeviant) GetDeviantSpectre(double[] bands, Dictionary<double, double> shiftedReference, double[] index, bool sfavorevoleSeEccede)
        {
            var retVal = (spectre: (SpectreValue?)null, sumDeviant: double.NaN);

            // Needs one measured value per band; otherwise no row is made and the sum stays NaN,
            // so InitTable adds no deviation row.
            if (bands.Length != 0 && index.Length == bands.Length)
            {
                double[] deviance = new double[bands.Length];
                for(int i = 0; i < bands.Length; i++)
                {
                    // Deviation is measured minus shifted reference, e.g. 48 dB against 50 dB
                    // gives -2; a band missing from the shifted curve keeps 0 and adds nothing to
                    // the sum.
                    if (shiftedReference.ContainsKey(bands[i]))
                        deviance[i] = index[i] - shiftedReference[bands[i]];
                }
                retVal.spectre = new SpectreValue(LevelsPlotEnum.Deviance, bands, deviance, LevelsPlotEnum.Deviance.ToString(), null);
                retVal.sumDeviant = SommaSfavorevoli(retVal.spectre, sfavorevoleSeEccede);
            }
            return retVal;
        }

        /// <summary>
        /// Adds up the unfavourable deviations as a positive amount. With sfavorevoleSeEccede set
        /// only values above 0 count, otherwise only values below 0, by their magnitude. For
        /// deviations +2, -3 and -1 that gives 2 in the first case and 4 in the second.
        /// </summary>
        private double SommaSfavorevoli(SpectreValue values, bool sfavorevoleSeEccede)
        {
            double retVal = 0;
            foreach (var value in values.Values)
            {
                if (sfavorevoleSeEccede)
                {
                    if (value.Value > 0)
                        retVal += value.Value;
                }
                else if (value.Value < 0)
                    retVal += -value.Value;
            }
            return retVal;
        }
    }

    /// <summary>
    /// One table row: the header shown beside it, its spectrum and a tooltip.
    /// </summary>
    public class IndexSpectreValue(string header, SpectreValue value, double? sommaSfavorevoli = null) : ViewModelBase
    {
        public string Header { get; set; } = header;
        public SpectreValue Value { get; set; } = value;

        public string Tooltip
        {
            get { return _tooltip; }
            set { _tooltip = value; OnPropertyChanged(nameof(Tooltip)); }
        }
        /// <summary>
        /// Built once from the constructor argument: a sum of 3.46 shows as the loaded label
        /// followed by ": 3.5", and rows without a sum get an empty tooltip.
        /// </summary>
        private string _tooltip = sommaSfavorevoli.HasValue ? $"{Utility.LoadString("IndexesTooltipSfavorevoli")}: {sommaSfavorevoli.Value:N1}" : string.Empty;
    }
}
