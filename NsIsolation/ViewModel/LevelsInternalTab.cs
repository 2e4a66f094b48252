/*
 * The four internal tabs an analysis can be on; Levels is 0.
 */
namespace MiriLia.NsModules.NsIsolation.ViewModel {
	public enum LevelsInternalTab {
		Levels, Reverberation, Indexes, Measurement
	}
}
