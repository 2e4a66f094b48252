/*
 * Code-behind for a Telerik grid that edits the band selectors of the ConfRicercaSorgentiAutoVM
 * set as DataContext. Cell validation, default thresholds and row acceptance are all handed to
 * that view model's BandSelector.
 */
using MiriLia.NsModules.ViewModel;
using System.Windows.Controls;

// L'elemento di modello Controllo utente è documentato all'indirizzo https://go.microsoft.com/fwlink/?LinkId=234236

namespace MiriLia.NsModules.View
{
    public partial class BandSourceSelectorControl : UserControl
    {
        /// <summary>
        /// Reads the DataContext on each access, so it needs a ConfRicercaSorgentiAutoVM: any other
        /// type throws InvalidCastException.
        /// </summary>
        MiriLia.NsModules.ViewModel.BandSourceSelectorVM _bandSelectorVM
        {
            get
            {
                return ((ConfRicercaSorgentiAutoVM)DataContext).BandSelector;
            }
        }
        public BandSourceSelectorControl()
        {
            InitializeComponent();
        }

        private void BandsSelectorGrid_CellValidating(object? sender, Telerik.Windows.Controls.GridViewCellValidatingEventArgs e)
        {
            // The column's UniqueName tells the selector which field is checked, and its message
            // becomes the cell's error text.
            e.IsValid = ((ConfRicercaSorgentiAutoVM)DataContext).BandSelector.IsValid(e.NewValue, e.Cell.Column.UniqueName, out string errorMessage);
            e.ErrorMessage = errorMessage;
        }

        private void BandsSelectorGrid_PreparingCellForEdit(object? sender, Telerik.Windows.Controls.GridViewPreparingCellForEditEventArgs e)
        {
            // A zero value is taken as unset and replaced by the column's initial threshold when
            // editing starts, while a nonzero value is kept.
            if (((Telerik.Windows.Controls.RadMaskedNumericInput)e.EditingElement).Value == 0)
                ((Telerik.Windows.Controls.RadMaskedNumericInput)e.EditingElement).Value = _bandSelectorVM.GetInitialThreshold(e.Column.UniqueName);
        }

        private void BandsSelectorGrid_RowValidated(object? sender, Telerik.Windows.Controls.GridViewRowValidatedEventArgs e)
        {
            // Only a row the selector accepts triggers a refresh, which redraws every row from its
            // bound data.
            if (_bandSelectorVM.GetValidSelector(e.Row.Item))
                if (sender is Telerik.Windows.Controls.RadGridView grid)
                    grid.Items.Refresh();
        }
        
    }
}
