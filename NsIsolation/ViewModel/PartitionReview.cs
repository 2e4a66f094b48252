/*
 * Builds the review row for one building partition. The constructor fills in unit, receiver,
 * source, partition, adaptation type and normative names, calls InitIndexes, then works out
 * compliance for the first reference index. InitIndexes rebuilds the index list from the
 * partition's global indexes for its noise type and calls the inherited SetReferences. Type labels
 * the partition as vertical or horizontal.
 */
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using System;
using System.Linq;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class PartitionReview : BuildingReviewBase, IBuildingReview
    {
        private BuildingPartition _partition;

        #region Costruttori

        public PartitionReview()
        {
        }

        public PartitionReview(BuildingPartition partition, string normativa, string riferimentoNormativo,
            int tipoAdattamento = 1)
        {
            Unit = partition.R1?.Parent ?? new Apartment();
            Receiver = partition.R1 ?? new Room();
            // Unlike the receiver, Source has no fallback and is null when R2 is null.
            Source = partition.R2;
            Partition = partition;
            TipoAdattamento = tipoAdattamento;

            Normativa = normativa;
            RiferimentoNormativo = riferimentoNormativo;

            InitIndexes();

            // Only the first reference key is checked, and only if the partition holds a value for
            // it.
            if (IndexReferences.Count > 0)
            {
                var indexRef = IndexReferences.Keys.First();
                if (partition.Indexes.Values.ContainsKey(indexRef))
                {
                    // The limit is looked up again from the configurator by that key and the
                    // unit's ClasseEdificioId. A null at any step of the chain yields a null
                    // limit, which is still passed to SetCompliance.
                    var limit = Configurator.Instance.GetRiferimentoNormativoInsulation(riferimentoNormativo)?
                        .Indexes?.FirstOrDefault(i => i.EqualsKey(indexRef))?
                        .Limits.FirstOrDefault(l => l.ClassId == Unit?.ClasseEdificioId);

                    partition.Indexes.Values[indexRef].SetCompliance(limit?.Value);
                    // The review's Compliance is copied only when the index value produced one, so
                    // a null result leaves it unchanged.
                    if (partition.Indexes.Values[indexRef].Compliance.HasValue)
                        Compliance = partition.Indexes.Values[indexRef].Compliance;
                }
            }
        }

        #endregion

        #region Proprieta

        public override string Type
        {
            get
            {
                string type = String.Empty;
                if (Partition!=null)
                {
                    switch (Partition.Type)
                    {

                        case PartitionType.Vertical:
                            type = Utility.LoadString("PartitionTypeVertical");
                            break;
                        case PartitionType.Horizontal:
                            type = Utility.LoadString("PartitionTypeHorizontal");
                            break;
                        default:
                            // Any partition type other than vertical or horizontal gets an empty
                            // label, as does a null Partition.
                            type = string.Empty;
                            break;
                    }

                }
                return type;
            }
        }

        public BuildingPartition Partition
        {
            get => _partition;
            set
            {
                _partition = value;
                OnPropertyChanged("Partition");
            }
        }

        public IBuildingReport BuildingReview
        {
            get => Partition;
            // The as cast sets Partition to null for any report that is not a BuildingPartition.
            set => Partition = value as BuildingPartition;
        }

        #endregion

        #region Metodi pubblici

        public void InitIndexes()
        {
            Indexes.Clear();
            if (Partition != null)
            {
                // Unlike the equipment review, SetReferences runs only when Partition is set. With
                // a null Partition the index list is just cleared.
                IndexValues = Partition.Indexes.GetGlobalIndexes(Partition.NoiseType);

                foreach (var indexRef in IndexValues.Keys)
                    Indexes.Add(new IndexDescription(indexRef));
                SetReferences();
            }
        }

        #endregion
    }
}
