/*
 * Code-behind whose grid validation rejects apartment cell edits that do not fit the view model's
 * floor and sub-floor counts.
 */
using System.Windows.Controls;
using System.Windows;


using Telerik.Windows.Documents.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.GridView;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsModules.ResourceDictionaries;

namespace MiriLia.NsModules.NsIsolation.View {
	public partial class BuildingSettingGeneralControl : UserControl {

		//***************************************************************************

		public BuildingSettingGeneralControl() {
			InitializeComponent();
		}

		//***************************************************************************

		private void ApartmentGrid_CellValidating(object sender, Telerik.Windows.Controls.GridViewCellValidatingEventArgs e) {
			// Checks run only when the DataContext is a BuildingSettingsVM and the edited row is
			// an Apartment; non-int values skip the numeric rules.
			BuildingSettingsVM viewModel = this.DataContext as BuildingSettingsVM;
			if (viewModel != null) {
				Apartment apartment = (e.Cell as FrameworkElement).DataContext as Apartment;
				if (apartment != null) {
					if (e.Cell.Column.UniqueName == "Name") {
						string value = e.NewValue as string;
						if (value != null) {
							// Only an empty string fails; null or non-string values pass.
							if (string.IsNullOrEmpty(value)) {
								e.IsValid = false;
								e.ErrorMessage = Utility.LoadString("BuildingUnitFloorsNotValid");
							}
						}
					}

					if (e.Cell.Column.UniqueName == "Floors") {
						object fv = e.NewValue;
						if (fv is int) {
							var f = (int)fv;
							// Keeps the apartment inside the building: NumFloors 5 and Floor 2
							// allow at most 3 floors, so Floors 4 fails.
							if (f > viewModel.NumFloors - apartment.Floor) {
								e.IsValid = false;
								e.ErrorMessage = Utility.LoadString("BuildingUnitFloorsNotValid");
							}
						}
					}

					if (e.Cell.Column.UniqueName == "SubFloors") {
						object sfv = e.NewValue;
						if (sfv is int) {
							var sf = (int)sfv;
							// Fails when above NumSubFloors or when the apartment is not on floor
							// 0; SubFloors 1 with Floor 2 fails.
							if (sf > viewModel.NumSubFloors || (sf != 0 && apartment.Floor != 0)) {
								if (sf != 0 && apartment.Floor != 0) {
									e.ErrorMessage = Utility.LoadString("BuildingUnitSubFloorsNotValid");
								} else {
									e.ErrorMessage = Utility.LoadString("BuildingUnitSubFloorsNotValid");
								}
								e.IsValid = false;
							}
						}
					}

					if (e.Cell.Column.UniqueName == "Floor") {
						object fv = e.NewValue;
						if (fv is int) {
							int f = (int)fv;
							// Same bound from the Floor side: Floor 3 plus Floors 3 is 6, which
							// fails for NumFloors 5.
							if (f + apartment.Floors > viewModel.NumFloors) {
								e.ErrorMessage = Utility.LoadString("BuildingUnitFloorsNotValid");
								e.IsValid = false;
							}
						}
					}
				}
			}
		}
	}
}
