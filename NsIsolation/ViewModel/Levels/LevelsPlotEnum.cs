/*
 * The kinds of curve or view a levels plot can show.
 */
namespace MiriLia.NsModules.NsIsolation.ViewModel.Levels {
    public enum LevelsPlotEnum {
		/// <summary>
		/// None is -1, so Insieme is 0 and the others count up from it.
		/// </summary>
		None = -1, Insieme, Sorgente, Ricevente, Fondo, ReverberationGlobals, ReverberationAverage, ReverberationDetail, Index, Reference, ShiftedReference, Deviance, Measurement, DiffRiceventeFondo, Equipment
    }
}
