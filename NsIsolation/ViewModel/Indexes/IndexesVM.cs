/*
 * Drives index calculation and display for one building partition. The constructor builds the list
 * of selectable indexes from the building's measuring standard and the partition's noise type, and
 * adds an aggregate entry in front of the partition's positions. The index selection, the position
 * selection and the octave switch each refresh the table and the global views. The parameter
 * properties read and write either the partition's parameters or the selected position's
 * parameters. InizializzaIndici recomputes the per-band indexes for the partition and each
 * position, then derives octave values from them, updates the modify status and rebuilds the
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Data;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility.Logs;
using MiriLia.NsUtility;
using MiriLia.NsModules.NsIsolation.ViewModel.Report;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Indexes
{
    using Model = MiriLia.NsModules.Model;
    public class IndexesVM : MainVMPartBase
    {
        /// <summary>
        /// Backing field for UseOctave; when it is true, Indici shows only the entries of
        /// _allIndexes that can have an octave value.
        /// </summary>
        private bool _useOctave;
        /// <summary>
        /// Stays empty unless the partition and a measuring standard name are present; in that case
        /// the constructor replaces it with a copy of the partition's positions plus an aggregate
        /// entry.
        /// </summary>
        public RadObservableCollection<SourcePosition> Posizioni { get; set; } = new();

        /// <summary>
        /// The full index list, built once in the constructor; Indici is rebuilt from it on every
        /// UseOctave change, so entries are filtered from here and never added to Indici directly.
        /// </summary>
        private List<IndexElement> _allIndexes = new();
        private RadObservableCollection<IndexElement> _indici = new();

        /// <summary>
        /// bp may be null; then only the child view models and the table header are set, and both
        /// Posizioni and Indici stay empty.
        /// </summary>
        public IndexesVM(IsolationMainVM mainVM, BuildingPartition? bp) : base(mainVM)
        {
            Global = new IndexesGlobalVM(mainVM);
            Plot = new IndexesPlotVM(mainVM);
            Table = new IndexesTableVM(mainVM, bp);
            this.Partition = bp;
            TableHeader = string.Format(Utility.LoadString("TableIndexTabHeader"), "");
            if (bp != null)
            {
                // Without a measuring standard name on the building, no positions or indexes are
                // set up.
                if (!string.IsNullOrEmpty(MainVM?.CurrentProject?.Building?.NormativaMisuraName))
                {
                    Posizioni = new(bp.Posizioni);
                    // Index 0 holds the aggregate, so the list starts with the whole-partition
                    // view.
                    Posizioni.Insert(0, SourcePosition.CreateGlobalPosition(Utility.LoadString("AggregatePositionName")));
                    // This goes through the A0L setter. PosizioneSelected is still null, so the
                    // value goes to the partition's parameters. The value resolves as stored
                    // value, then analysis value, then 10. If nothing was stored, null differs
                    // from the resolved number, so the setter stores it and calls
                    // InizializzaIndici.
                    A0L = Partition.Indexes.Parameters.A0Lvalue ?? Model.Analisi.AnalisiIsolamento?.A0L ?? 10;
                    // If the name matches no standard, the index list stays empty.
                    NormativaBuilding? normativa = Configurator.Instance.GetNormativaBuilding(
                   MainVM.CurrentProject.Building.NormativaMisuraName);
                    if (normativa != null)
                    {
                        // InizializzaIndici computes nothing while the partition has no standard,
                        // so this assignment is what enables it.
                        Partition.Normativa = normativa;
                        // Walking the enum keeps the list in enum order. An index is kept only if
                        // the standard defines it and its noise type equals the partition's; for
                        // example, an impact-noise partition gets only impact indexes.
                        foreach (IndexEnum index in Enum.GetValues(typeof(IndexEnum)))
                        {
                            if (normativa.Indexes.Any(i => i.Key == index))
                            {
                                if (index.ToNoiseType() == bp.NoiseType)
                                    _allIndexes.Add(new IndexElement(index, index.ToDescription(), ""));
                            }
                        }
                        // Indici gets its own collection, so later filtering never alters
                        // _allIndexes.
                        Indici = new(_allIndexes);
                    }
                }
            }
        }
        public IndexesGlobalVM Global { get; set; }
        public IndexesPlotVM Plot { get; set; }
        public virtual IndexesTableVM Table { get; set; }

        public IndexEnum CurrentIndex { get; set; }
        public BuildingPartition Partition { get; set; }
        public RadObservableCollection<IndexElement> Indici
        {
            get => _indici;
            set
            {
                _indici = value;
                OnPropertyChanged();
            }
        }

        private string _tableHeader = string.Empty;
        public string TableHeader
        {
            get => _tableHeader;
            set
            {
                _tableHeader = value;
                OnPropertyChanged();
            }
        }

        private string _plotHeader = string.Empty;
        public string PlotHeader
        {
            get => _plotHeader;
            set
            {
                _plotHeader = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilds the visible list, sets the octave flag on its entries, keeps the selection if
        /// it is still listed and re-inits the table with the new mode.
        /// </summary>
        public bool UseOctave
        {
            get => _useOctave;
            set
            {
                _useOctave = value;
                OnPropertyChanged();

                // The check below skips reselection when nothing was selected or when the selected
                // index is the enum's zero value.
                var oldSelected = IndiceSelected?.Index ?? 0;
                Indici = _useOctave
                    ? new RadObservableCollection<IndexElement>(
                        _allIndexes.Where(i => i.CanHasOctaveValue)
                        )
                    : new(_allIndexes)
                    ;

                // The entries are the same objects held in _allIndexes, so the flag stays on them
                // after the list is rebuilt again.
                UpdateIndexNames();

                if (oldSelected != 0 && !Indici.Any(i => i.Index == oldSelected))
                {
                    // Example: an index without an octave value is selected and octave mode is
                    // turned on; it drops out of the list, so the first remaining entry is
                    // selected. The selection setter already refreshes the table once before the
                    // init below.
                    IndiceSelected = Indici.FirstOrDefault();
                }

                if (IndiceSelected != null && PosizioneSelected != null)
                {
                    // The octave mode is set before InitTable so the table builds in the new mode;
                    // only this path passes Plot to the table.
                    Table.UseOctave = UseOctave;
                    Table.InitTable(IndiceSelected, PosizioneSelected, Plot);
                }
            }
        }

        IndexElement? _indiceSelected;
        /// <summary>
        /// Changing the index also changes IsCalpestio, so that property is notified too; the table
        /// and the global views are then refreshed through RefreshIndexView.
        /// </summary>
        public IndexElement? IndiceSelected
        {
            get => _indiceSelected;
            set
            {
                _indiceSelected = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsCalpestio));
                if (_indiceSelected != null)
                {
                    // An index with no description in the dictionary gets an empty plot header.
                    PlotHeader = IsolationReportPreviewVM.INDEX_DESCRIPTION.GetValueOrDefault(_indiceSelected.Index) ?? string.Empty;
                }
                RefreshIndexView();
            }
        }

        /// <summary>
        /// True only when the selected index has the impact-noise type; false when nothing is
        /// selected.
        /// </summary>
        public bool IsCalpestio
        {
            get
            {
                var ind = IndiceSelected;
                if (ind == null) return false;
                return ind.Index.ToNoiseType() == NoiseType.IMPACT_NOISE;
            }
        }


        SourcePosition? _PosizioneSelected;
        /// <summary>
        /// Setting the same position again does nothing. Unlike RefreshIndexView, this re-inits
        /// only the table, not the global views.
        /// </summary>
        public SourcePosition? PosizioneSelected
        {
            get => _PosizioneSelected;
            set
            {
                if (_PosizioneSelected != value)
                {
                    _PosizioneSelected = value;
                    OnPropertyChanged();

                    if (IndiceSelected != null && PosizioneSelected != null)
                    {
                        Table.InitTable(IndiceSelected, PosizioneSelected);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the partition's value when the aggregate or no position is selected, and the
        /// selected position's own value otherwise. Each falls back to the analysis value, then to
        /// 10.
        /// </summary>
        public double A0L
        {
            get => (PosizioneSelected?.IsTotal ?? true)
                ? Partition.Indexes.Parameters.A0Lvalue ?? Analisi.AnalisiIsolamento?.A0L ?? 10
                : PosizioneSelected.Indexes.Parameters.A0Lvalue ?? Analisi.AnalisiIsolamento?.A0L ?? 10;
            set
            {
                bool isTotal = PosizioneSelected?.IsTotal ?? true;
                var cureentValue = isTotal
                    ? Partition.Indexes.Parameters.A0Lvalue
                    : PosizioneSelected.Indexes.Parameters.A0Lvalue;
                // The stored value is nullable, so a missing value differs from any number; the
                // first write always stores it and triggers the full recomputation, including the
                // levels tables.
                if (cureentValue != value)
                {
                    if (isTotal)
                        Partition.Indexes.Parameters.A0Lvalue = value;
                    else
                        PosizioneSelected.Indexes.Parameters.A0Lvalue = value;
                    OnPropertyChanged();
                    InizializzaIndici();
                }
            }
        }

        /// <summary>
        /// Same pattern as A0L, but a change only raises the property change and does not recompute
        /// the indexes.
        /// </summary>
        public double A0D
        {
            get => (PosizioneSelected?.IsTotal ?? true)
                ? Partition.Indexes.Parameters.A0Dvalue ?? Analisi.AnalisiIsolamento?.A0D ?? 10
                : PosizioneSelected.Indexes.Parameters.A0Dvalue ?? Analisi.AnalisiIsolamento?.A0D ?? 10;
            set
            {
                bool isTotal = PosizioneSelected?.IsTotal ?? true;
                var cureentValue = isTotal
                    ? Partition.Indexes.Parameters.A0Dvalue
                    : PosizioneSelected.Indexes.Parameters.A0Dvalue;
                if (cureentValue != value)
                {
                    if (isTotal)
                        Partition.Indexes.Parameters.A0Dvalue = value;
                    else
                        PosizioneSelected.Indexes.Parameters.A0Dvalue = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same pattern, with a default of 0.5.
        /// </summary>
        public double T0D
        {
            get => (PosizioneSelected?.IsTotal ?? true)
                ? Partition.Indexes.Parameters.T0Dvalue ?? Analisi.AnalisiIsolamento?.T0D ?? 0.5
                : PosizioneSelected.Indexes.Parameters.T0Dvalue ?? Analisi.AnalisiIsolamento?.T0D ?? 0.5;
            set
            {
                bool isTotal = PosizioneSelected?.IsTotal ?? true;
                var cureentValue = isTotal
                    ? Partition.Indexes.Parameters.T0Dvalue
                    : PosizioneSelected.Indexes.Parameters.T0Dvalue;
                if (cureentValue != value)
                {
                    if (isTotal)
                        Partition.Indexes.Parameters.T0Dvalue = value;
                    else
                        PosizioneSelected.Indexes.Parameters.T0Dvalue = value;
                    OnPropertyChanged();
                    // A T0D change recomputes the indexes but passes false, so the per-position
                    // levels tables are not re-initialised.
                    InizializzaIndici(false);
                }
            }
        }

        /// <summary>
        /// Default 500. The setter writes even when the value is unchanged and never triggers a
        /// recomputation.
        /// </summary>
        public double ReferenceFrequency
        {
            get => (PosizioneSelected?.IsTotal ?? true)
                ? Partition.Indexes.Parameters.ReferenceFrequency ?? Analisi.AnalisiIsolamento?.ReferenceFrequency ?? 500
                : PosizioneSelected.Indexes.Parameters.ReferenceFrequency ?? Analisi.AnalisiIsolamento?.ReferenceFrequency ?? 500;
            set
            {
                if (PosizioneSelected?.IsTotal ?? true)
                    Partition.Indexes.Parameters.ReferenceFrequency = value;
                else
                    PosizioneSelected.Indexes.Parameters.ReferenceFrequency = value;
                OnPropertyChanged();
            }
        }

        private RelayCommand _InizializzaIndiciCommand;

        /// <summary>
        /// Created on first access and always executable; running it performs the full
        /// recomputation, levels tables included.
        /// </summary>
        public RelayCommand InizializzaIndiciCommand
        {
            get
            {
                if (_InizializzaIndiciCommand == null)
                {
                    _InizializzaIndiciCommand = new RelayCommand(
                        new Action<object>(InizializzaIndiciCommand_Execute),
                        new Predicate<object>(InizializzaIndiciCommand_CanExecute));
                }
                return _InizializzaIndiciCommand;
            }
        }
        private void InizializzaIndiciCommand_Execute(object obj)
        {
            InizializzaIndici();
        }

        private bool InizializzaIndiciCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Recomputes everything for the active partition. Exceptions are logged and not rethrown,
        /// so callers never see a failure.
        /// </summary>
        virtual public void InizializzaIndici(bool initLevelsTable = true)
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                // Nothing happens unless the active partition has a source position and a
                // standard.
                if (MainVM.PartitionAttiva?.PosizioneSorgente != null &&
                    MainVM.PartitionAttiva.Partition.Normativa != null)
                {
                    // When initLevelsTable is false, this loop does nothing.
                    foreach (SourcePosition pos in MainVM.PartitionAttiva.Partition.Posizioni)
                    {
                        if (initLevelsTable)
                        {
                            MainVM.PartitionAttiva.Levels.Table.InitTable(pos, false);
                        }
                    }
                    // The guard above already requires a non-null standard, so on this path the
                    // configurator lookup is not reached.
                    NormativaBuilding? normativa = MainVM.PartitionAttiva.Partition.Normativa ?? Configurator.Instance.GetNormativaBuilding(
                            MainVM.CurrentProject?.Building?.NormativaMisuraName);
                    if (normativa != null)
                    {
                        // Keeps the bands inside the standard's range, both ends included. For
                        // example, bands 50…5000 with a range of 100…3150 keep 100…3150. If no
                        // band falls in the range, nothing is computed.
                        double[] bands = MainVM.PartitionAttiva.Reverberation.Table.Bands
                            .Where(b => normativa.FirstFrequency <= b && b <= normativa.LastFrequency).ToArray();
                        if (bands.Length > 0)
                        {
                            // The partition's levels and reverberation times, taken at the
                            // filtered bands.
                            double[] emittente = MainVM.PartitionAttiva.Partition.GetLemittente(bands);
                            double[] ricevente = MainVM.PartitionAttiva.Partition.GetLricevente(bands);
                            double[] fondo = MainVM.PartitionAttiva.Partition.GetLfondo(bands);
                            double[] riverberi = MainVM.PartitionAttiva.Partition.GetRiverberi(bands);
                            CalcoloIndici(normativa, bands, ref emittente, ref ricevente, ref fondo, ref riverberi);
                            // The order matters. CalcoloIndici fills Indexes (and their Bands),
                            // which CalcoloIndiciOct reads to derive octave values.
                            CalcoloIndiciOct(bands, ref emittente, ref ricevente, ref fondo, ref riverberi);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            BaseLogged.log.Debug("End");
        }

        /// <summary>
        /// Copies the standard's defaults through the setters. An A0L change and a T0D change each
        /// start a recomputation before ReferenceFrequency is set, so those runs use the old
        /// frequency. Only the final InizializzaIndici call sees all four new values, so up to
        /// three recomputations can run.
        /// </summary>
        public void NormativaChanged()
        {
            if (Partition.Normativa != null)
            {
                A0D = Partition.Normativa.A0D;
                A0L = Partition.Normativa.A0L;
                T0D = Partition.Normativa.T0D;
                ReferenceFrequency = Partition.Normativa.ReferenceFrequency;
                InizializzaIndici();
            }
        }

        /// <summary>
        /// Impact noise skips the source-level check. For example, an empty source array with 16
        /// receiver, background and reverberation values passes. Airborne noise needs a non-empty
        /// source array as long as the receiver array. Any other mismatch returns without computing
        /// or warning.
        /// </summary>
        private void CalcoloIndici(NormativaBuilding? normativa, double[] bands, ref double[] emittente, ref double[] ricevente, ref double[] fondo, ref double[] riverberi)
        {
            if (normativa != null)
            {
                if (MainVM.PartitionAttiva != null &&
                    (MainVM.PartitionAttiva.Partition.NoiseType == NoiseType.IMPACT_NOISE ||
                     (emittente.Length != 0 && ricevente.Length == emittente.Length)) &&
                    fondo.Length == ricevente.Length && riverberi.Length == fondo.Length
                    )
                {
                    // Snapshot taken before recomputation; it is used below to decide the modify
                    // status.
                    var previousValues = new IndexesValues(MainVM.PartitionAttiva.Partition.Indexes);
                    // The four values come from the property getters, so they may be the selected
                    // position's values; this one set is applied to the partition and to every
                    // position.
                    IndexesParameters? pars = new()
                    {
                        A0Lvalue = A0L,
                        A0Dvalue = A0D,
                        T0Dvalue = T0D,
                        ReferenceFrequency = ReferenceFrequency,
                        SogliaDifferenza1 = normativa.SogliaDifferenza1,
                        SogliaDifferenza2 = normativa.SogliaDifferenza2,
                        SogliaDifferenzaMin = normativa.SogliaDifferenzaMin
                    };

                    // Partition-level indexes, computed from the whole-partition arrays.
                    InsulationIndexes.InitIndexes(
                        Analisi.AnalisiIsolamento!,
                        MainVM.PartitionAttiva.Partition,
                        emittente, ricevente, fondo, riverberi, bands,
                        MainVM.PartitionAttiva.Partition.Ricevente,
                        MainVM.PartitionAttiva.Partition.Emittente,
                        MainVM.PartitionAttiva.Partition,
                        Configurator.Instance.AirborneReferences,
                        Configurator.Instance.ImpactReferences, pars);

                    // UNCHANGED only when the new values compare equal to the snapshot and the
                    // status was not already MODIFIED; once modified, the status stays MODIFIED.
                    MainVM.PartitionAttiva.Partition.Status = (previousValues.CompareTo(MainVM.PartitionAttiva.Partition.Indexes) == 0 && MainVM.PartitionAttiva.Partition.Status != ModifyStatus.MODIFIED) ? ModifyStatus.UNCHANGED : ModifyStatus.MODIFIED;

                    foreach (SourcePosition pos in MainVM.PartitionAttiva.Partition.Posizioni)
                    {
                        // Each position's levels are picked at the chosen bands from the
                        // position's own band list.
                        var emittentePos = BuildingPartition.FiltraBande(bands, pos.Lemittente, pos.BandeLivelli);
                        var riceventePos = BuildingPartition.FiltraBande(bands, pos.Lricevente, pos.BandeLivelli);
                        var fondoPos = BuildingPartition.FiltraBande(bands, pos.Lfondo, pos.BandeLivelli);
                        // Reverberation times use the keys of the position's reverberation map as
                        // their band list.
                        var riverberiPos = BuildingPartition.FiltraBande(bands, pos.Riverberi, pos.ReverberationTime.Keys);

                        InsulationIndexes.InitIndexes(
                            Analisi.AnalisiIsolamento!,
                            pos, emittentePos, riceventePos, fondoPos, riverberiPos, bands,
                            MainVM.PartitionAttiva.Partition.Ricevente, MainVM.PartitionAttiva.Partition.Emittente,
                            MainVM.PartitionAttiva.Partition,
                            Configurator.Instance.AirborneReferences,
                            Configurator.Instance.ImpactReferences, pars);
                    }

                    // Goes through the PosizioneSelected setter, so a change re-inits the table.
                    // If no position has this Id, the selection becomes null and RefreshIndexView
                    // below does nothing.
                    PosizioneSelected = Posizioni.FirstOrDefault(p => p.Id == "#TTTTTT#");
                    // With no index selected yet, the first index with a non-empty name is chosen
                    // and its setter refreshes the view; otherwise the current view is refreshed
                    // directly.
                    if (IndiceSelected == null)
                    {
                        IndiceSelected = Indici.FirstOrDefault(i => !string.IsNullOrEmpty(i.Name));
                    }
                    else
                    {
                        RefreshIndexView();
                    }

                    // Report piani
                    MainVM.UnitReviews.GetValueOrDefault(
                        MainVM.PartitionAttiva.Partition.R1.Parent?.Id ?? string.Empty)?.RefreshTable(MainVM.PartitionAttiva.Partition);

                    // Report edifici
                    if (MainVM.CurrentProject != null)
                    {
                        // The project takes over the partition's status, so a modified partition
                        // marks the project as modified.
                        MainVM.CurrentProject.Status = MainVM.PartitionAttiva.Partition.Status;
                    }
                    if (MainVM.ProjectVM.Report != null && MainVM.CurrentProject?.Building != null)
                    {
                        // Rebuilds the building reports from the newly computed indexes.
                        MainVM.ProjectVM.Report.InitReports(MainVM.CurrentProject.Building);
                    }
                }
            }
            else
            {
                MainVM.ShowWarning(Utility.LoadString("WarningNormativeNotFound"), NotificationType.Normal);
            }
        }

        /// <summary>
        /// Derives octave values for the partition and then for each position. It needs an active
        /// partition and an analysis; exceptions are logged and not rethrown.
        /// </summary>
        private void CalcoloIndiciOct(double[] bands, ref double[] emittente, ref double[] ricevente, ref double[] fondo, ref double[] riverberi)
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                if (MainVM.PartitionAttiva != null && Analisi.AnalisiIsolamento != null)
                {
                    // All enum values are passed, but SetOctaveIndex acts only on those in its
                    // switch; the others get no octave value.
                    IndexEnum[] indexes = Enum.GetValues<IndexEnum>();

                    // At partition level, the arrays already filtered by InizializzaIndici are
                    // used as they are.
                    SetOctaveIndex(indexes, MainVM.PartitionAttiva.Partition, emittente,
                        ricevente, fondo, riverberi,
                        MainVM.PartitionAttiva.Partition, Analisi.AnalisiIsolamento);

                    foreach (SourcePosition pos in MainVM.PartitionAttiva.Partition.Posizioni)
                    {
                        // Each position gets its own levels, filtered to the bands as CalcoloIndici does.
                        SetOctaveIndex(indexes, pos, BuildingPartition.FiltraBande(bands, pos.Lemittente, pos.BandeLivelli),
                            BuildingPartition.FiltraBande(bands, pos.Lricevente, pos.BandeLivelli), BuildingPartition.FiltraBande(bands, pos.Lfondo, pos.BandeLivelli),
                            BuildingPartition.FiltraBande(bands, pos.Riverberi, pos.ReverberationTime.Keys),
                            MainVM.PartitionAttiva.Partition, Analisi.AnalisiIsolamento);
                    }
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            BaseLogged.log.Debug("End");
        }

        void SetOctaveIndex(IndexEnum[] indexes, IIndexesContainer container, double[] Lemittente, double[] Lricevente, double[] Lfondo,
            double[] riverberi, BuildingPartition partition, IAnalysisInsulation analisi)
        {
            // Keeps every third band starting at position 1, the middle of each group of three.
            // For example, 100, 125, 160, 200, 250, 315 gives 125 and 250.
            container.IndexesOct.Bands = container.Indexes.Bands.Where((value, index) => index % 3 == 1).ToArray();

            foreach (IndexEnum index in indexes)
            {
                // Several index kinds share one octave slot. Dls2mn, BARRIER_INS and
                // ISOLATION_OF_FACADE_SPACE all store under Dls2mn, and the two BARRIER_INS
                // variants store under Dls2mnT, so the later case overwrites the same key if
                // AddValue replaces.
                switch (index)
                {
                    // This case and those below it, except the two level-array cases, convert the
                    // container's own per-band values from CalcoloIndici.
                    case IndexEnum.RPrime:
                        container.IndexesOct.AddValue(IndexEnum.RPrime,
                            analisi.Rprimo_Oct(container.Indexes.GetValue(IndexEnum.RPrime)));
                        break;
                    case IndexEnum.Dls2mn:
                    case IndexEnum.BARRIER_INS:
                    case IndexEnum.ISOLATION_OF_FACADE_SPACE:
                        // This case and DLS_2M_N_T work from the raw level arrays passed in, not
                        // from the container's own third-octave values.
                        container.IndexesOct.AddValue(IndexEnum.Dls2mn,
                            analisi.Dls_2m_n_Oct(Lemittente, Lricevente, Lfondo, riverberi, partition));
                        break;
                    case IndexEnum.Dls2mnT:
                    case IndexEnum.BARRIER_INS_D:
                    case IndexEnum.BARRIER_INS_N:
                        container.IndexesOct.AddValue(IndexEnum.Dls2mnT,
                            analisi.Dls_2m_n_T_Oct(Lemittente, Lricevente, Lfondo, riverberi));
                        break;
                    case IndexEnum.DnT:
                        container.IndexesOct.AddValue(IndexEnum.DnT,
                            analisi.DnT_Oct(container.Indexes.GetValue(IndexEnum.DnT)));
                        break;
                    case IndexEnum.LPrimen:
                        container.IndexesOct.AddValue(IndexEnum.LPrimen,
                            analisi.Lprimo_n_Oct(container.Indexes.GetValue(IndexEnum.LPrimen)));
                        break;
                    case IndexEnum.LPrimenT:
                        container.IndexesOct.AddValue(IndexEnum.LPrimenT,
                            analisi.Lprimo_nT_Oct(container.Indexes.GetValue(IndexEnum.LPrimenT)));
                        break;
                    // DNT_LAMAX uses the same DnT_Oct conversion as DnT but stores under its own
                    // key.
                    case IndexEnum.DNT_LAMAX:
                        container.IndexesOct.AddValue(IndexEnum.DNT_LAMAX,
                            analisi.DnT_Oct(container.Indexes.GetValue(IndexEnum.DNT_LAMAX)));
                        break;
                }
            }
        }

        /// <summary>
        /// Needs both an index and a position. The table is re-initialised, then the global view
        /// gets three entries for the same index, with the suffixes "", " + C" and " + Ctr".
        /// </summary>
        private void RefreshIndexView()
        {
            if (IndiceSelected != null && PosizioneSelected != null)
            {
                Table.InitTable(IndiceSelected, PosizioneSelected);
                Global.Index = new IndexElement(IndiceSelected.Index, IndiceSelected.RunName, "");
                Global.IndexC = new IndexElement(IndiceSelected.Index, IndiceSelected.RunName, " + C");
                Global.IndexCtr = new IndexElement(IndiceSelected.Index, IndiceSelected.RunName, " + Ctr");
            }
        }

        /// <summary>
        /// Sets the octave flag on each entry in the current list to match UseOctave.
        /// </summary>
        private void UpdateIndexNames()
        {
            foreach (var i in Indici)
            {
                i.Octave = UseOctave;
            }
        }
    }
}
