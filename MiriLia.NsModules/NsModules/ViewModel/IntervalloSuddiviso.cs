/*
 * Holds a header string paired with an IntervalloDateTime value, and declares an empty
 * two-parameter generic class.
 */
using System.Runtime.CompilerServices;

using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel {
    public class IntervalloSuddiviso
    {
        public string Header { get; set; }
        public IntervalloDateTime Intervallo { get; set; }
    }

    class List<T1,T2>
    {
    }
}
