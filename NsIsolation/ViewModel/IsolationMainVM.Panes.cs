using System;
using System.Collections.Generic;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsEnvironment.ViewModel;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Report;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsUtility;
using SpectralHistogramVM = MiriLia.NsModules.ViewModel.SpectralHistogramVM;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    /// <summary>
    /// The panes of IsolationMainVM: the analysis of each partition and equipment, the unit
    /// reviews and the report previews open in the document host, and the active one of each.
    /// </summary>
    public partial class IsolationMainVM
    {
        private AnalisiVM _partitionAttiva;
        private AnalisiEquipmentVM _equipmentAttivo;
        private IAnalisiAttiva _analisiAttiva;
        private UnitReviewVM _reviewAttiva;
        private IsolationReportPreviewVM _reportAttivo;

        /// <summary>The partition analyses open, by partition id.</summary>
        public Dictionary<string, AnalisiVM> Partitions { get; } = new Dictionary<string, AnalisiVM>();

        /// <summary>The equipment analyses open, by equipment id.</summary>
        public Dictionary<string, AnalisiEquipmentVM> Equipments { get; } = new Dictionary<string, AnalisiEquipmentVM>();

        /// <summary>The unit reviews open, by unit id.</summary>
        public Dictionary<string, UnitReviewVM> UnitReviews { get; } = new Dictionary<string, UnitReviewVM>();

        /// <summary>The report previews open, by unit id followed by element id.</summary>
        public Dictionary<string, IsolationReportPreviewVM> Reports { get; } = new Dictionary<string, IsolationReportPreviewVM>();

        /// <summary>The reverberation tables worked out, by source position id.</summary>
        public Dictionary<string, ReverbTableVM> CachedReverberationValues { get; } = new Dictionary<string, ReverbTableVM>();

        /// <summary>The time-history table window open, or null.</summary>
        public MeasurementTableVM TableVM { get; set; }

        /// <summary>Raised when another partition analysis becomes the active one.</summary>
        public event Action<AnalisiVM> PartitionAttivaChanged;

        public AnalisiVM PartitionAttiva
        {
            get => _partitionAttiva;
            private set
            {
                _partitionAttiva = value;
                OnPropertyChanged(nameof(PartitionAttiva));
                if (value != null)
                    PartitionAttivaChanged?.Invoke(value);
            }
        }

        public AnalisiEquipmentVM EquipmentAttivo { get => _equipmentAttivo; private set { _equipmentAttivo = value; OnPropertyChanged(nameof(EquipmentAttivo)); } }

        /// <summary>The partition or equipment analysis last made active.</summary>
        public IAnalisiAttiva AnalisiAttiva { get => _analisiAttiva; private set { _analisiAttiva = value; OnPropertyChanged(nameof(AnalisiAttiva)); } }

        public UnitReviewVM ReviewAttiva { get => _reviewAttiva; private set { _reviewAttiva = value; OnPropertyChanged(nameof(ReviewAttiva)); } }

        public IsolationReportPreviewVM ReportAttivo { get => _reportAttivo; private set { _reportAttivo = value; OnPropertyChanged(nameof(ReportAttivo)); } }

        /// <summary>Set by the document host: opens the pane of a partition at a source position.</summary>
        public Func<BuildingPartition, SourcePosition, AnalisiVM> LoadPartitionView { get; set; }

        /// <summary>Set by the document host: opens the pane of an equipment.</summary>
        public Func<BuildingEquipment, AnalisiEquipmentVM> LoadEquipmentView { get; set; }

        /// <summary>Set by the document host: opens the review of a unit.</summary>
        public Func<Apartment, UnitReviewVM> LoadUnitReviewView { get; set; }

        /// <summary>Set by the document host: opens the report preview of an element of a unit.</summary>
        public Func<Apartment, IBuildingReport, IndexValues, IsolationReportPreviewVM> LoadReportView { get; set; }

        /// <summary>Set by the document host: opens the spectrum of a measurement.</summary>
        public Func<OctaveMeasureDoc, SpectreValue, SpectralHistogramVM> LoadMeasurementView { get; set; }

        /// <summary>Opens (or makes active) the analysis of a partition, at the source position when given.</summary>
        public void ApriPartizione(BuildingPartition bp, SourcePosition sp)
        {
            if (bp == null)
                return;
            if (!Partitions.TryGetValue(bp.Id, out var analisi))
            {
                analisi = LoadPartitionView?.Invoke(bp, null);
                if (analisi == null)
                    return;
                Partitions[bp.Id] = analisi;
            }
            // The active analysis first: the pane's controls read it when PartitionAttiva hands them their navigation item.
            AnalisiAttiva = analisi;
            PartitionAttiva = analisi;
            ShowCursorsTab = true;
            // The position is set once the analysis is the active one: its level and reverberation
            // tables fill the plots and read the position of the active analysis.
            if (sp != null && analisi.PosizioneSorgente?.Id != sp.Id)
                analisi.PosizioneSorgente = sp;
        }

        /// <summary>Opens (or makes active) the analysis of an equipment.</summary>
        public void ApriImpianto(BuildingEquipment be)
        {
            if (be == null)
                return;
            bool nuova = !Equipments.TryGetValue(be.Id, out var analisi);
            if (nuova)
            {
                analisi = LoadEquipmentView?.Invoke(be);
                if (analisi == null)
                    return;
                Equipments[be.Id] = analisi;
            }
            // The reverberation controls bind an equipment's members only while no partition is active.
            PartitionAttiva = null;
            AnalisiAttiva = analisi;
            EquipmentAttivo = analisi;
            ShowCursorsTab = true;
            // A new analysis fills its reverberation table once it is the active one (the table reads the
            // active equipment's position); its aggregate is what the equipment's indexes normalise with.
            if (nuova)
                analisi.Reverberation.TableEquipment.InitTable();
        }

        /// <summary>Opens (or makes active) the review of a unit.</summary>
        public void ApriRevisione(Apartment unit)
        {
            if (unit == null)
                return;
            if (!UnitReviews.TryGetValue(unit.Id, out var review))
            {
                review = LoadUnitReviewView?.Invoke(unit);
                if (review == null)
                    return;
                UnitReviews[unit.Id] = review;
            }
            ReviewAttiva = review;
        }

        /// <summary>Opens (or makes active) the report preview of an element of a unit, for an index when given.</summary>
        public void ApriReportView(Apartment unit, IBuildingReport br, IndexValues index)
        {
            if (unit == null || br == null)
                return;
            string key = unit.Id + br.Id;
            if (!Reports.TryGetValue(key, out var report) || report.Index?.Id != index?.Id)
            {
                // the preview open for another index gives way to one of the index asked
                report?.Close();
                report = LoadReportView?.Invoke(unit, br, index);
                if (report == null)
                    return;
                Reports[key] = report;
            }
            ReportAttivo = report;
        }

        /// <summary>Opens what a building tree element shows: its partition, equipment, unit review or spectrum.</summary>
        public void ApriElemento(object element)
        {
            switch (element)
            {
                case BuildingPartition bp:
                    ApriPartizione(bp, null);
                    break;
                case SourcePosition sp:
                    ApriPartizione(sp.Partition, sp);
                    break;
                case MisurePosizione mp:
                    ApriPartizione(mp.GetPartition(), mp.GetPosition());
                    break;
                case BuildingEquipment be:
                    ApriImpianto(be);
                    break;
                case MisureImpianto mi:
                    ApriImpianto(mi.Impianto);
                    break;
                case Apartment unit:
                    ApriRevisione(unit);
                    break;
                case OctaveMeasureDoc omd:
                    LoadMeasurementView?.Invoke(omd, SpettroMisura(omd));
                    break;
            }
        }
    }
}
