/*
 * Validates cell edits in an apartment grid against the building's floor counts held by the view
 * model in DataContext; a rejected edit gets IsValid set to false and a localized message.
 */
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.Model;
using Telerik.Windows.Controls;
using System.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View;

public partial class BuildingSettingsUnitControl : UserControl
{
    public BuildingSettingsUnitControl() {
        InitializeComponent();
    }

    private void ApartmentGrid_CellValidating(object sender, GridViewCellValidatingEventArgs e) {
        // When the DataContext or the row is of another type, no check runs and the edit is left
        // as it is.
        if (DataContext is BuildingSettingsVM bs) {
            if (e.Cell.DataContext is Apartment apartment) {
                if (e.Cell.Column.UniqueName == "Name") {
                    if (e.NewValue is string str) {
                        if (string.IsNullOrEmpty(str)) {
                            e.IsValid = false;
                            e.ErrorMessage = Utility.LoadString("BuildingUnitFloorsNotValid");
                        }
                    }
                }

                if (e.Cell.Column.UniqueName == "Floors") {
                    if (e.NewValue is int value) {
                        // The apartment's floors must fit above its start floor: with NumFloors 10
                        // and Floor 7, up to 3 floors pass and 4 is rejected.
                        if (value > bs.NumFloors - apartment.Floor) {
                            e.IsValid = false;
                            e.ErrorMessage = Utility.LoadString("BuildingUnitFloorsNotValid");
                        }
                    }
                }
                if (e.Cell.Column.UniqueName == "SubFloors") {
                    if (e.NewValue is int value) {
                        // Sub-floors are allowed only for an apartment that starts at floor 0, and
                        // never more than the building has.
                        if (value > bs.NumSubFloors || (value != 0 && apartment.Floor != 0)) {
                            e.ErrorMessage = value != 0 && apartment.Floor != 0 ? Utility.LoadString("BuildingUnitSubFloorsNotValid"):Utility.LoadString("BuildingUnitSubFloorsNotValid");
                            e.IsValid = false;
                        }
                    }
                }

                if (e.Cell.Column.UniqueName == "Floor") {
                    if (e.NewValue is int value) {
                        // Compares the new start floor with the row's current Floors value, the
                        // mirror of the Floors check above.
                        if (value + apartment.Floors > bs.NumFloors) {
                            e.ErrorMessage = Utility.LoadString("BuildingUnitFloorsNotValid");
                            e.IsValid = false;
                        }
                    }
                }
            }
        }
    }
}
