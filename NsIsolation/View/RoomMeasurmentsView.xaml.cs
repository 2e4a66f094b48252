/*
 * Dialog code-behind for a room's measurements. It builds a RoomMeasurementsVM and gives it two
 * callbacks: one expands the selected node of the positions tree, and one opens a measurement
 * preview so the user can pick a download filter.
 */
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System.Windows;

namespace MiriLia.NsModules.NsIsolation.View
{
	/// <summary>
	/// Logica di interazione per RoomMeasurmentsView.xaml
	/// </summary>
	public partial class RoomMeasurmentsView : OkCancelWindow
	{
		public RoomMeasurementsVM? ViewModel => base.DataContext as RoomMeasurementsVM;

		public RoomMeasurmentsView(IsolationMainVM mainVM, Room room, BuildingSettingsVM bsVM)
		{
			this.InitializeComponent();
			var vm = new RoomMeasurementsVM(mainVM, room, bsVM);
			this.DataContext = vm;
			vm.GetDownloadFilter2 = this.GetDownloadFilter;
			vm.PosizioniChanged = this.RefreshPosizioni;
		}

		private void RefreshPosizioni()
		{
			this.PosizioniTree.SelectedContainer?.ExpandAll();
		}

		private DownloadFilter GetDownloadFilter(NoiseStudioVM arg, NsSoundSession session)
		{
			DownloadFilter? filter = null;
			var v = new MiriLia.NsModules.View.PreviewMisuraView(arg, session);
			// Only an accepted preview yields its filter; a cancelled or closed dialog returns
			// null.
			if (v.ShowDialog(Window.GetWindow(this)).GetValueOrDefault())
			{
				filter = v.ViewModel.Filter;
			}
			return filter;
		}
	}
}
