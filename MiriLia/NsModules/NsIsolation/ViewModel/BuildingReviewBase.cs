using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    /// <summary>
    /// A row of the unit review: the indexes of a partition or an equipment of the unit, each with
    /// the limit for the unit's building class in the reference standard, the difference from it and
    /// the verdict. The selected index gives the row's own value, limit, difference and verdict.
    /// </summary>
    public abstract class BuildingReviewBase : ViewModelBase
    {
        private IndexDescription _indexSelected;
        private PassFailEnum? _compliance;

        public Room Receiver { get; set; }
        public Room Source { get; set; }
        public Apartment Unit { get; set; }
        public string Standard { get; set; }
        public List<IndexDescription> Indexes { get; set; } = new();
        public Dictionary<IndexEnum, double> IndexValues { get; set; } = new();
        public Dictionary<IndexEnum, double?> IndexReferences { get; set; } = new();
        public Dictionary<IndexEnum, double?> Differences { get; set; } = new();
        public Dictionary<IndexEnum, PassFailEnum?> Compliances { get; set; } = new();
        public double ExpandedUncertainity { get; set; }
        public string Notes { get; set; }
        public int TipoAdattamento { get; protected set; }
        /// <summary>The measurement standard and the reference standard (classes and limits) the row is judged by.</summary>
        public string Normativa { get; set; }
        public string RiferimentoNormativo { get; set; }
        public double IndexValue { get; set; }
        public double? IndexReference { get; set; }
        public double? Difference { get; set; }

        public PassFailEnum? Compliance
        {
            get => _compliance;
            set { _compliance = value; OnPropertyChanged(nameof(Compliance)); }
        }

        /// <summary>Choosing an index shows its value, limit, difference and verdict.</summary>
        public IndexDescription IndexSelected
        {
            get => _indexSelected;
            set
            {
                _indexSelected = value;
                var key = value?.Key;
                IndexValue = key != null && IndexValues.TryGetValue(key.Value, out var v) ? v : double.NaN;
                IndexReference = key != null ? IndexReferences.GetValueOrDefault(key.Value) : null;
                // From the limit, as a row whose SetReferences gives IndexReferences alone (equipment) is judged too.
                var index = new IndexValues { Id = key ?? default, Value = IndexValue };
                index.SetCompliance(double.IsNaN(IndexValue) ? null : IndexReference);
                Difference = IndexValue - IndexReference;
                Compliance = index.Compliance;
                OnPropertyChanged(nameof(IndexSelected));
                OnPropertyChanged(nameof(IndexValue));
                OnPropertyChanged(nameof(IndexReference));
                OnPropertyChanged(nameof(Difference));
            }
        }

        public abstract string Type { get; }

        /// <summary>
        /// Takes, for each index of the row, the limit of the unit's class in the reference standard,
        /// the difference of the value from it and the verdict (an insulation index passes when it
        /// reaches the limit, a level index when it does not exceed it); selects the first index with a limit.
        /// </summary>
        protected virtual void SetReferences()
        {
            IndexReferences.Clear();
            Differences.Clear();
            Compliances.Clear();
            var riferimento = Configurator.Instance.GetRiferimentoNormativoInsulation(RiferimentoNormativo);
            foreach (var value in IndexValues)
            {
                var limit = riferimento?.Indexes.FirstOrDefault(i => i.EqualsKey(value.Key))?
                    .Limits.FirstOrDefault(l => l.ClassId == Unit?.ClasseEdificioId)?.Value;
                if (limit == null)
                    continue;
                var index = new IndexValues { Id = value.Key, Value = value.Value };
                index.SetCompliance(limit);
                IndexReferences[value.Key] = limit;
                Differences[value.Key] = value.Value - limit;
                Compliances[value.Key] = index.Compliance;
            }
            IndexSelected = Indexes.FirstOrDefault(i => i.Key != null && IndexReferences.ContainsKey(i.Key.Value)) ?? Indexes.FirstOrDefault();
        }
    }
}
