/*
 * Presents one piece of building equipment as a report component of the isolation view, wrapping a
 * BuildingEquipment and exposing its index values for binding. The constructor collects the octave
 * measurements of the equipment, asks NsDocument for the integration and correction choices they
 * allow, and picks the integration that matches the code already stored on the equipment. The
 * Integrazione and Correzione properties write their selections straight back into
 * Equipment.Indexes as text codes, and a null selection stores "NOCORR". InitProspetto1 rebuilds
 * six observable tables of three labelled rows each from those indexes, and runs again whenever
 * Equipment is assigned.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using MiriLia.NsIsolation.ViewModel.EquipmentIndexes;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class ReportEquipment : ViewModelBase, IReportIsolationComponent
    {
        private IsolationMainVM _mainVM;
        public RadObservableCollection<Integrazioni> IntegrazioniDisponibili { get; set; } = new RadObservableCollection<Integrazioni>();
        public RadObservableCollection<Correzioni> CorrezioniDisponibili { get; set; } = new RadObservableCollection<Correzioni>();
        /// <summary>
        /// Each Prospetto1 collection holds three rows filled by InitProspetto1: the plain level
        /// first, then the nT variant, then the n variant, with labels carrying sub and sup markup.
        /// </summary>
        public RadObservableCollection<Prospetto1Index> Prospetto1LAS { get; set; } = new RadObservableCollection<Prospetto1Index>();
        public RadObservableCollection<Prospetto1Index> Prospetto1LAF { get; set; } = new RadObservableCollection<Prospetto1Index>();
        public RadObservableCollection<Prospetto1Index> Prospetto1LAeq { get; set; } = new RadObservableCollection<Prospetto1Index>();
        public RadObservableCollection<Prospetto1Index> Prospetto1LCS { get; set; } = new RadObservableCollection<Prospetto1Index>();
        public RadObservableCollection<Prospetto1Index> Prospetto1LCF { get; set; } = new RadObservableCollection<Prospetto1Index>();
        public RadObservableCollection<Prospetto1Index> Prospetto1LCeq { get; set; } = new RadObservableCollection<Prospetto1Index>();
        public RadObservableCollection<IReportIsolationComponent> Items { get; set; } = new RadObservableCollection<IReportIsolationComponent>();
		
        /// <summary>
        /// Starts as an empty instance; the constructor replaces it through the Equipment setter.
        /// </summary>
        private BuildingEquipment _equipment=new BuildingEquipment();
        public ReportEquipment(BuildingEquipment be, Apartment parent, NormativaBuilding normativa, IsolationMainVM mainVM)
        {
            // Assigning through the property raises change notifications and already runs
            // InitProspetto1. Display is read on the next line, so it depends on this assignment
            // happening first.
            Equipment = be;
            Parent = parent;
            Display = Equipment.Display;
            _mainVM = mainVM;
            // Keeps only the OctaveMeasureDoc elements of the list at index 1 of Equipment.Misure
            // and wraps each one in a Misura. The query is deferred, so the filtering happens only
            // when the sequence is enumerated.
            IEnumerable<Misura> lsMisure = Equipment.Misure[1].Misure.Where(md => md is OctaveMeasureDoc).Select(md => new Misura(md as OctaveMeasureDoc));
            RadObservableCollection<Integrazioni> _integrazioniDisponibili = new RadObservableCollection<Integrazioni>();
            foreach (Integrazioni integrazioneDisponibile in NsDocument.GetIntegrazioniDisponibili(lsMisure))
            {
                _integrazioniDisponibili.Add(integrazioneDisponibile);
            }
            IntegrazioniDisponibili = _integrazioniDisponibili;
            // If Integration is "NORM" and an entry with that code exists, that entry is selected.
            // Otherwise FirstOrDefault gives null, and the Integrazione setter overwrites
            // Integration with "NOCORR".
            Integrazione = IntegrazioniDisponibili.FirstOrDefault(i => i.Integrazione == Equipment.Indexes.Integration);

            // CorrezioniDisponibili must be filled before the Correzione getter is read, because
            // that getter searches this list.
            RadObservableCollection<Correzioni> _correzioniDisponibili = new RadObservableCollection<Correzioni>();
            foreach (Correzioni correzioneDisponibile in NsDocument.GetCorrezioniDisponibili())
            {
                _correzioniDisponibili.Add(correzioneDisponibile);
            }
            CorrezioniDisponibili = _correzioniDisponibili;

            // Rebuilds the tables a second time after the setter's call. The clears at the start
            // of InitProspetto1 keep the rows from doubling.
            InitProspetto1();
        }

        public string Id
        {
            get
            {
                return Equipment.Id;
            }
        }
        public BuildingEquipment Equipment
        {
            get
            {
                return _equipment;
            }
            set
            {
                _equipment = value;
                OnPropertyChanged("Equipment");
                OnPropertyChanged("IntegrazioniDisponibili");
                // Refreshes the six tables in place, so views bound to the same collection
                // instances are told of the change through collection notifications.
                InitProspetto1();
            }
        }
        public IBuildingReport BuildingReport
        {
            get
            {
                return Equipment;
            }
        }
        public Apartment Parent { get; set; }
        public string Display { get; set; }
        /// <summary>
        /// The text is chosen by Equipment.Indexes.Integration. For example, "STD" loads the
        /// resource "UseCorrectionStandardized", while any other code, null included, gives an
        /// empty string.
        /// </summary>
        public string Correction
        {
            get
            {
                string result = string.Empty;
                switch (Equipment.Indexes.Integration)
                {
                    case "NOCORR":
                        result = Utility.LoadString("UseCorrectionNoCorr");
                        break;
                    case "NORM":
                        result = Utility.LoadString("UseCorrectionNormalized");
                        break;
                    case "STD":
                        result = Utility.LoadString("UseCorrectionStandardized");
                        break;
                    default:
                        return String.Empty;
                }
                return result;
            }
        }
        private Integrazioni _integrazione;
        public Integrazioni Integrazione
        {
            get
            {
                return _integrazione;
            }
            set
            {
                // The code is written into the equipment before the backing field is set, so the
                // stored index and the selected object agree. Clearing the selection with null
                // stores "NOCORR".
                Equipment.Indexes.Integration = value?.Integrazione ?? "NOCORR";
                _integrazione = value;
                OnPropertyChanged("Integrazione");
            }
        }
        /// <summary>
        /// Has no backing field: each read searches CorrezioniDisponibili for the entry whose code
        /// equals Equipment.Indexes.Correction. It returns null when nothing matches, for instance
        /// after a null assignment stored "NOCORR" and no entry has that code.
        /// </summary>
        public Correzioni Correzione
        {
            get
            {
                return CorrezioniDisponibili.FirstOrDefault(c => c.Correzione == Equipment.Indexes.Correction);
            }
            set
            {
                Equipment.Indexes.Correction = value?.Correzione ?? "NOCORR";
                OnPropertyChanged("Correzione");
            }
        }
        public void InitProspetto1()
        {
            // Clearing before adding means repeated calls, such as those from the constructor and
            // the Equipment setter, leave exactly three rows per table.
            Prospetto1LAS.Clear();
            Prospetto1LAF.Clear();
            Prospetto1LAeq.Clear();
            Prospetto1LCS.Clear();
            Prospetto1LCF.Clear();
            Prospetto1LCeq.Clear();
            // Row order is the same in every table: footnote a) marks the max value, b) the nT
            // variant and c) the n variant, each paired with the matching field of
            // Equipment.Indexes.
            Prospetto1LAS.Add(new Prospetto1Index("LAS<sub>max</sub><sup>a)</sup>", Equipment.Indexes.LASmax));
            Prospetto1LAS.Add(new Prospetto1Index("LAS<sub>max,nT</sub><sup>b)</sup>", Equipment.Indexes.LASmax_nT));
            Prospetto1LAS.Add(new Prospetto1Index("LAS<sub>max,n</sub><sup>c)</sup>", Equipment.Indexes.LASmax_n));
            Prospetto1LAF.Add(new Prospetto1Index("LAF<sub>max</sub><sup>a)</sup>", Equipment.Indexes.LAFmax));
            Prospetto1LAF.Add(new Prospetto1Index("LAF<sub>max,nT</sub><sup>b)</sup>", Equipment.Indexes.LAFmax_nT));
            Prospetto1LAF.Add(new Prospetto1Index("LAF<sub>max,n</sub><sup>c)</sup>", Equipment.Indexes.LAFmax_n));
            Prospetto1LAeq.Add(new Prospetto1Index("LA<sub>eq</sub><sup>a)</sup>", Equipment.Indexes.LAeqmax));
            Prospetto1LAeq.Add(new Prospetto1Index("LA<sub>eq,nT</sub><sup>b)</sup>", Equipment.Indexes.LAeqmax_nT));
            Prospetto1LAeq.Add(new Prospetto1Index("LA<sub>eq,n</sub><sup>c)</sup>", Equipment.Indexes.LAeqmax_n));
            Prospetto1LCS.Add(new Prospetto1Index("LCS<sub>max</sub><sup>a)</sup>", Equipment.Indexes.LCSmax));
            Prospetto1LCS.Add(new Prospetto1Index("LCS<sub>max,nT</sub><sup>b)</sup>", Equipment.Indexes.LCSmax_nT));
            Prospetto1LCS.Add(new Prospetto1Index("LCS<sub>max,n</sub><sup>c)</sup>", Equipment.Indexes.LCSmax_n));
            Prospetto1LCF.Add(new Prospetto1Index("LCF<sub>max</sub><sup>a)</sup>", Equipment.Indexes.LCFmax));
            Prospetto1LCF.Add(new Prospetto1Index("LCF<sub>max,nT</sub><sup>b)</sup>", Equipment.Indexes.LCFmax_nT));
            Prospetto1LCF.Add(new Prospetto1Index("LCF<sub>max,n</sub><sup>c)</sup>", Equipment.Indexes.LCFmax_n));
            // The LCeq table follows the same pattern, taking its three values from the LCeqmax
            // group of indexes.
            Prospetto1LCeq.Add(new Prospetto1Index("LC<sub>eq</sub><sup>a)</sup>", Equipment.Indexes.LCeqmax));
            Prospetto1LCeq.Add(new Prospetto1Index("LC<sub>eq,nT</sub><sup>b)</sup>", Equipment.Indexes.LCeqmax_nT));
            Prospetto1LCeq.Add(new Prospetto1Index("LC<sub>eq,n</sub><sup>c)</sup>", Equipment.Indexes.LCeqmax_n));
        }
    }
}
