/*
 * Review control contract exposing its apartment id, read-only.
 */
namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public interface IUnitReviewControl {

		#region Public and internal properties

		public string ApartmentId { get; }

		#endregion

	}
}
