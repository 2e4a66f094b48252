/*
 * Builds the review row for one building equipment item. The constructor fills in the unit, the
 * receiver and source rooms, the equipment and the two normative names, then calls InitIndexes.
 * InitIndexes rebuilds the index list from the equipment's level indexes and then calls
 * SetReferences. SetReferences uses the normative names and the unit's building class to pick one
 * limit and the selected index. Type turns the equipment category into a localized label.
 */
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using System.Linq;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class EquipmentReview : BuildingReviewBase, IBuildingReview
    {
        /// <summary>
        /// Starts as an empty equipment, so Equipment is non-null after the parameterless
        /// constructor until something assigns it.
        /// </summary>
        private BuildingEquipment _equipment = new BuildingEquipment();

        public EquipmentReview()
        {
        }

        public EquipmentReview(BuildingEquipment equipment, string normativa, string riferimentoNormativo)
        {
            // Unit comes from the receiver room's parent. When R1 or its parent is null, a new
            // Apartment is used instead. Receiver and Source fall back to new rooms in the same
            // way.
            Unit = equipment.R1?.Parent ?? new Apartment();
            Receiver = equipment.R1 ?? new Room();
            Source = equipment.R2 ?? new Room();
            Equipment = equipment;
            Normativa = normativa;
            RiferimentoNormativo = riferimentoNormativo;
            // InitIndexes runs last because SetReferences reads Equipment, Normativa,
            // RiferimentoNormativo and Unit, all of which are set above.
            InitIndexes();
        }

        public BuildingEquipment Equipment
        {
            get => _equipment;
            set
            {
                _equipment = value;
                OnPropertyChanged("Equipment");
            }
        }

        public IBuildingReport BuildingReview
        {
            get => Equipment;
            // The setter uses as, so a report that is not a BuildingEquipment sets Equipment to
            // null, and Type then returns an empty string.
            set => Equipment = value as BuildingEquipment;
        }

        public override string Type
        {
            get
            {
                // Stays empty only when Equipment is null. Any category without its own case falls
                // through to the Others label.
                string type = string.Empty;
                if (Equipment != null)
                {
                    switch (Equipment.Tipologia)
                    {
                        case PlantClass.AuxiliaryEquipment:
                            type = Utility.LoadString("AuxiliaryEquipment");
                            break;
                        case PlantClass.Bathtub:
                            type = Utility.LoadString("Bathtub");
                            break;
                        case PlantClass.CoolingEquipment:
                            type = Utility.LoadString("CoolingEquipment");
                            break;
                        case PlantClass.EmptingBath:
                            type = Utility.LoadString("EmptingBath");
                            break;
                        case PlantClass.FillingBath:
                            type = Utility.LoadString("FillingBath");
                            break;
                        case PlantClass.HeatingEquipment:
                            type = Utility.LoadString("HeatingEquipment");
                            break;
                        case PlantClass.Lift:
                            type = Utility.LoadString("Lift");
                            break;
                        case PlantClass.MechanicalVentilation:
                            type = Utility.LoadString("MechanicalVentilation");
                            break;
                        case PlantClass.MotorDrivenCarParkDoor:
                            type = Utility.LoadString("MotorDrivenCarParkDoor");
                            break;
                        case PlantClass.Others:
                            type = Utility.LoadString("Others");
                            break;
                        case PlantClass.RubbishChute:
                            type = Utility.LoadString("RubbishChute");
                            break;
                        case PlantClass.ShowerCabin:
                            type = Utility.LoadString("ShowerCabin");
                            break;
                        case PlantClass.WaterCloset:
                            type = Utility.LoadString("WaterCloset");
                            break;
                        case PlantClass.WaterTap:
                            type = Utility.LoadString("WaterTap");
                            break;
                        default:
                            type = Utility.LoadString("Others");
                            break;
                    }
                }

                return type;
            }
        }

        #region Metodi pubblici

        public void InitIndexes()
        {
            // Indexes is cleared first so that repeated calls do not append duplicate
            // descriptions. With a null Equipment the list stays empty, but SetReferences still
            // runs.
            Indexes.Clear();
            if (Equipment != null)
            {
                // IndexValues keeps the level index values, and Indexes gets one IndexDescription
                // per key of that dictionary.
                IndexValues = Equipment.Indexes.GetLevelIndexes();

                foreach (var indexRef in IndexValues.Keys)
                    Indexes.Add(new IndexDescription(indexRef));
            }

            SetReferences();
        }

        #endregion

        protected override void SetReferences()
        {
            // Both lookups go through the shared Configurator by name. If either returns null, or
            // Equipment is null, the method does nothing and IndexReferences keeps whatever it
            // held before.
            var normativa = Configurator.Instance.GetNormativaBuilding(Normativa);
            var normativaInsulation = Configurator.Instance.GetRiferimentoNormativoInsulation(RiferimentoNormativo);
            if (Equipment != null && normativa != null && normativaInsulation != null)
            {
                IndexReferences.Clear();
                // The equipment noise type decides which index applies:
                // CalpestioImpiantiInDotazioniServizio uses the absolute impact noise level, and
                // every other type uses the absolute continuous noise level. A null Indexes list
                // gives no index.
                var EquipmentNoiseType = Equipment.Tipologia.ToEquipmentNoiseType();
                var indexCD = EquipmentNoiseType == EquipmentNoiseType.CalpestioImpiantiInDotazioniServizio
                    ? normativaInsulation.Indexes?.FirstOrDefault(i => i.Type == NoiseType.AssoluteImpactNoiseLevel)
                    : normativaInsulation.Indexes?.FirstOrDefault(i => i.Type == NoiseType.
                    AbsoluteContinuousNoiseLevel);

                if (indexCD != null)
                {
                    // The limit is the one whose ClassId matches the unit's ClasseEdificioId. With
                    // no match, no reference is added, but IndexSelected is still set.
                    var limit = indexCD.Limits.FirstOrDefault(l => l.ClassId == Unit?.ClasseEdificioId);
                    if (limit != null)
                        IndexReferences.Add(indexCD.Key.Value, limit.Value);
                    // IndexSelected is null when no description in Indexes matches the chosen
                    // index key.
                    IndexSelected = Indexes.FirstOrDefault(i => i.EqualsKey(indexCD.Key));
                }
            }
        }
    }
}
