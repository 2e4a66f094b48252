using System;
using System.Linq;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    /// <summary>
    /// The review of a unit: one row per partition and equipment of its rooms, each index judged
    /// against the limits of the unit's building class in the building's reference standard.
    /// </summary>
    public class UnitReviewVM : MainVMPartBase
    {
        private IBuildingReview _selectedPartition;
        private RelayCommand _apriPartizioneCommand;

        public UnitReviewVM(IsolationMainVM mainVM, Apartment unit) : base(mainVM)
        {
            Unit = unit;
            Refresh();
        }

        public Apartment Unit { get; }
        public RadObservableCollection<IBuildingReview> Reviews { get; } = new RadObservableCollection<IBuildingReview>();
        public IBuildingReview SelectedPartition { get => _selectedPartition; set { _selectedPartition = value; OnPropertyChanged(); } }

        /// <summary>Called when the unit is no longer in the building, to close its pane.</summary>
        public Action<UnitReviewVM> CloseAction { get; set; }

        /// <summary>Opens the analysis of the selected row's partition or equipment.</summary>
        public RelayCommand ApriPartizioneCommand => _apriPartizioneCommand ??= new RelayCommand(_ =>
        {
            if (SelectedPartition is PartitionReview pr)
                MainVM.ApriPartizione(pr.Partition, null);
            else if (SelectedPartition is EquipmentReview er)
                MainVM.ApriImpianto(er.Equipment);
        });

        /// <summary>Rebuilds every row from the unit's partitions and equipment.</summary>
        public void Refresh()
        {
            var building = MainVM.CurrentProject?.Building;
            if (building != null && !building.Apartments.Contains(Unit))
            {
                CloseAction?.Invoke(this);
                return;
            }
            Reviews.Clear();
            foreach (var room in Unit.Rooms)
            {
                foreach (var bp in room.Partitions)
                    Reviews.Add(new PartitionReview(bp, building?.NormativaMisuraName, building?.RiferimentoNormativoName));
                foreach (var be in room.Impianti)
                    Reviews.Add(new EquipmentReview(be, building?.NormativaEquipmentName, building?.RiferimentoNormativoName));
            }
        }

        /// <summary>Rebuilds the row of a partition whose indexes were computed again.</summary>
        public void RefreshTable(BuildingPartition bp)
        {
            var building = MainVM.CurrentProject?.Building;
            var old = Reviews.OfType<PartitionReview>().FirstOrDefault(r => r.Partition == bp);
            if (old == null)
                return;
            Reviews[Reviews.IndexOf(old)] = new PartitionReview(bp, building?.NormativaMisuraName, building?.RiferimentoNormativoName);
        }
    }
}
