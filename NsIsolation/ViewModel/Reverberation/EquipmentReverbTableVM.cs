/*
 * Reverberation table for an equipment analysis. It builds on the base table with an empty
 * BuildingPartition, keeps the equipment and the analysis view model, and takes its band range
 * from the analysis. Recomputing the aggregate also reinitializes the analysis indexes.
 * GetReverberationForNormalize extracts aggregated reverberation values per frequency for one of
 * two norms, chosen by the norm name.
 */
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsUtility;
using System.Collections.Generic;
using System.Linq;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Reverberation
{
    public class EquipmentReverbTableVM : ReverbTableVM
    {
        AnalisiEquipmentVM _analisi;
        public EquipmentReverbTableVM(IsolationMainVM mainVM, BuildingEquipment be, AnalisiEquipmentVM analisi) : base(mainVM, new BuildingPartition())
        {
            // The equipment is stored in the inherited _buildingEquipment field rather than passed
            // to the base constructor.
            _buildingEquipment = be;
            _analisi = analisi;
        }

        public double FirstBand => _analisi.FirstBand;

        public double LastBand => _analisi.LastBand;

        internal void InitTable()
        {
            // Nothing happens when there is no active equipment or when it has no
            // PosizioneFittizia.
            if (MainVM.EquipmentAttivo?.PosizioneFittizia != null)
            {
                InitTable(MainVM.EquipmentAttivo.PosizioneFittizia, false, true);
                // The aggregate is recomputed unless it is Recorded and already has rows, so
                // recorded data is kept.
                if (AggregateMeaning != AggregateMeaningEnum.Recorded || TableAggregate.Count == 0)
                {
                    AggiornaAggregate();
                }
            }
        }

        public override void AggiornaAggregate()
        {
            base.AggiornaAggregate();
            // Runs after the base update so the analysis indexes are rebuilt from the new
            // aggregate.
            _analisi.Index.InitIndexes();
        }

        public Dictionary<double, double> GetReverberationForNormalize(string norm)
        {
            var aggIndex = ReverbTableVM.GetAggIndex(ShowImpulse);
            var reverbs = new Dictionary<double, double>();
            // The norm name is matched by substring. A name containing 10052 takes the survey path
            // even if it also contains 16032, and a name containing neither gives an empty
            // dictionary.
            if (norm.Contains("10052"))
            {
                reverbs = GetReverberationNormalizeSurvey(aggIndex);
            }
            else if (norm.Contains("16032"))
            {
                reverbs = GetReverberationNormalizeEng(aggIndex);
            }
            return reverbs;
        }

        private Dictionary<double, double> GetReverberationNormalizeEng(int aggIndex)
        {
            Dictionary<double, double> errorTerms = new Dictionary<double, double>();
            if (TableAggregate.ContainsKey(aggIndex))
            {
                // Keeps every band from 50 to 5000 inclusive and divides each value by 1000, so
                // 800 at 1000 becomes 0.8. A missing aggregate index gives an empty dictionary.
                errorTerms = TableAggregate[aggIndex].Values
                    .Where(x => (50 <= x.Key && x.Key <= 5000))
                    .ToDictionary(x => x.Key, x => x.Value / 1000);
            }

            return errorTerms;
        }
        private Dictionary<double, double> GetReverberationNormalizeSurvey(int aggIndex)
        {
            var errorTerms = new Dictionary<double, double>();
            // All three bands 500, 1000 and 2000 must be present, otherwise the result is empty.
            // Each value is divided by 1000, so 600 becomes 0.6.
            if (TableAggregate.ContainsKey(aggIndex) && TableAggregate[aggIndex].Values.ContainsKey(500)
                && TableAggregate[aggIndex].Values.ContainsKey(1000)
                && TableAggregate[aggIndex].Values.ContainsKey(2000))
            {
                errorTerms.Add(500, TableAggregate[aggIndex].Values[500] / 1000);
                errorTerms.Add(1000, TableAggregate[aggIndex].Values[1000] / 1000);
                errorTerms.Add(2000, TableAggregate[aggIndex].Values[2000] / 1000);
            }

            return errorTerms;
        }
    }
}
