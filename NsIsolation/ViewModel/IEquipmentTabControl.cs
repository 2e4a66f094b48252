/*
 * Tab control contract exposing its equipment id, read-only.
 */
namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public interface IEquipmentTabControl {
		public string EquipmentId { get; }
	}
}
