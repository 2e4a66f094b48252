/*
 * Code-behind that replaces the partition grid's own new-row creation with the view model's
 * AddPartitionCommand, then re-raises the grid event through its own AddingNewDataItem event.
 */
using System;
using System.Windows.Controls;
using MiriLia.NsModules.NsIsolation.ViewModel;
using Telerik.Windows.Controls.GridView;

namespace MiriLia.NsModules.NsIsolation.View {

	public partial class BuildingSettingsPartitionControl : UserControl {
		//***************************************************************************

		public BuildingSettingsPartitionControl() {
			InitializeComponent();
		}

		//***************************************************************************

		public event EventHandler<GridViewAddingNewEventArgs> AddingNewDataItem;

		//***************************************************************************

		private void GridPartitions_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e) {
			BuildingSettingsVM viewModel = this.DataContext as BuildingSettingsVM;
			if (viewModel != null) {
				if (viewModel.AddPartitionCommand != null) {
					viewModel.AddPartitionCommand.Execute(e);
					// Cancelling stops the grid from inserting its default item; subscribers
					// receive the same args, already cancelled.
					e.Cancel = true;
					AddingNewDataItem?.Invoke(this, e);
				}
			}
		}
	}
}
