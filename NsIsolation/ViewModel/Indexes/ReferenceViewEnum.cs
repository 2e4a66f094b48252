/*
 * Flags that choose which reference curves a plot shows.
 */
using System;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Indexes {
    [Flags]
    public enum ReferenceViewEnum {
		/// <summary>
		/// All is 3, the bitwise OR of Reference (1) and ShiftedReference (2).
		/// </summary>
		None=0,	Reference=1, ShiftedReference=1<<1,	All=3 
    }
}
