/*
 * Plot tab contract exposing its partition id, read-only.
 */
namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public interface IPlotTabControl {
		#region Public and internal properties

		public string PartitionId { get; }

		#endregion

	}
}
