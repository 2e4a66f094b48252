/*
 * Code-behind for a measures view in which two boolean dependency properties hide the project tree
 * and workspaces panes, and users can drag selected grid rows. Each property's static change
 * callback forwards to an instance method that shows or collapses four related elements together.
 * IsVisibleChanged handlers collapse a container again if it reappears while its property is
 * false. Drag initialization is hooked when the grid loads and packs the current selection into a
 * payload.
 */
using System.Windows.Controls;
using System.Windows;


using Telerik.Windows.Documents.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

using Telerik.Windows.DragDrop;
using System.Collections.ObjectModel;

using Telerik.Windows.DragDrop.Behaviors;

namespace MiriLia.NsModules.NsIsolation.View {
	public partial class BuildingSettingsMeasuresControl : UserControl {

		//***************************************************************************

		public BuildingSettingsMeasuresControl() {
			InitializeComponent();
		}

		//***************************************************************************

		public static readonly DependencyProperty ShowProjectTreeProperty = DependencyProperty.Register("ShowProjectTree", typeof(bool), typeof(BuildingSettingsMeasuresControl), new PropertyMetadata(true, ShowProjectTreeChanged));

		/// <summary>
		/// Defaults to true; the change callback runs only when the value actually changes, so the
		/// elements are updated only after the property is set to a different value.
		/// </summary>
		public bool ShowProjectTree {
			
			get { return (bool)GetValue(ShowProjectTreeProperty); }
			set { SetValue(ShowProjectTreeProperty, value); }
		}

		/// <summary>
		/// The property registration requires a static callback, which forwards to the instance so
		/// that the element fields can be reached.
		/// </summary>
		private static void ShowProjectTreeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var bsmc = d as BuildingSettingsMeasuresControl;
			if (bsmc != null) {
				bsmc.OnShowProjectTreeChanged(e);
			}
		}

		private void OnShowProjectTreeChanged(DependencyPropertyChangedEventArgs e) {
			// All four elements are switched together; Collapsed also removes them from layout.
			ProjectTree.Visibility = ShowProjectTree ? Visibility.Visible : Visibility.Collapsed;
			ProjectTreePane.Visibility = ShowProjectTree ? Visibility.Visible : Visibility.Collapsed;
			ProjectTreeGroup.Visibility = ShowProjectTree ? Visibility.Visible : Visibility.Collapsed;
			ProjectTreeContainer.Visibility = ShowProjectTree ? Visibility.Visible : Visibility.Collapsed;
		}

		//***************************************************************************

		public static readonly DependencyProperty ShowWorkspacesProperty = DependencyProperty.Register("ShowWorkspaces", typeof(bool), typeof(BuildingSettingsMeasuresControl), new PropertyMetadata(true, ShowWorkspacesChanged));

		/// <summary>
		/// Same pattern as ShowProjectTree, defaulting to true, for the workspaces grid and its
		/// pane, group and container.
		/// </summary>
		public bool ShowWorkspaces {
			get { return (bool)GetValue(ShowWorkspacesProperty); }
			set { SetValue(ShowWorkspacesProperty, value); }
		}

		private static void ShowWorkspacesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var bsmc = d as BuildingSettingsMeasuresControl;
			if (bsmc != null) {
				bsmc.OnShowWorkspacesChanged(e);
			}
		}

		private void OnShowWorkspacesChanged(DependencyPropertyChangedEventArgs e) {
			GridWorkSpaces.Visibility = ShowWorkspaces ? Visibility.Visible : Visibility.Collapsed;
			WorkspacesPane.Visibility = ShowWorkspaces ? Visibility.Visible : Visibility.Collapsed;
			WorkspacesGroup.Visibility = ShowWorkspaces ? Visibility.Visible : Visibility.Collapsed;
			WorkspacesContainer.Visibility = ShowWorkspaces ? Visibility.Visible : Visibility.Collapsed;
		}

		//***************************************************************************

		private void RadGridViewSessions_Loaded(object sender, RoutedEventArgs e) {
			RadGridView radGridView = sender as RadGridView;
			if (radGridView != null) {
				// Drag handling is attached once the grid exists, so it applies to whichever grid
				// raised Loaded.
				DragDropManager.AddDragInitializeHandler(radGridView, OnDragInitialize);
			}
		}

		//-----------------------------------------------------------------------------

		//	Rif: https://stackoverflow.com/questions/45724604/how-to-drag-telerik-grid-view-rows-to-another-grid-view-using-xaml-in-c-sharp-t
		private void OnDragInitialize(object sender, DragInitializeEventArgs args) {
			args.AllowedEffects = DragDropEffects.All;
			IDragPayload payload = DragDropPayloadManager.GeneratePayload(null);
			RadGridView radGridView = args.OriginalSource as RadGridView;
			if (radGridView != null) {
				// A null SelectedItems makes the comparison false, and with no selection args.Data
				// stays unset, so nothing is carried.
				if (radGridView.SelectedItems?.Count > 0) {
					ObservableCollection<object> selectedItems = radGridView.SelectedItems;
					// The selection collection itself is stored under the key DragData, which a
					// drop target must use to read it.
					payload.SetData("DragData", selectedItems);
					args.Data = payload;
				}
			}
		}

		//-----------------------------------------------------------------------------

		private void OnGiveFeedback(object sender, Telerik.Windows.DragDrop.GiveFeedbackEventArgs args) {
			// Marks the feedback as handled so that later handlers do not process it.
			args.Handled = true;
		}

		//***************************************************************************

		private void ProjectTreeContainer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if (e.NewValue is bool visible) {
				// Collapsing here raises IsVisibleChanged again with false, which this check
				// ignores, so there is no loop.
				if (visible && (ShowProjectTree == false)) {
					ProjectTreeContainer.Visibility = Visibility.Collapsed;
				}
			}
		}

		//-----------------------------------------------------------------------------

		private void WorkspacesContainer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			// Uses the sender instead of a named field, so it works for whichever split container
			// raised the event.
			if (sender is RadSplitContainer container) {
				if (e.NewValue is bool visible) {
					if (visible && (ShowWorkspaces == false)) {
						container.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		//***************************************************************************

		private void RadGridViewSessions_Filtering(object sender, GridViewFilteringEventArgs e) {
		}
	}
}
