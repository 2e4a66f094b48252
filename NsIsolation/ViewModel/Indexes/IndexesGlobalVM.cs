/*
 * Stores the values and display strings for a partition's rating and its adaptation terms, and
 * raises a change notice from every setter, even when the new value equals the old one. Assigning
 * one of the six IndexElement properties also runs FormatIndex on that element. FormatIndex may
 * append "w" to the element's own Subscript and a comma to the matching view-model subscript
 * field. Those subscript fields are passed by ref, so the comma goes straight into the backing
 * field and raises no change notice for the subscript property itself. Three value properties
 * (IndexValueC_100_3150, IndexValueCtr_50_3150 and IndexValueCtr_100_5000) have no matching
 * element, superscript or subscript.
 */
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.ViewModel.Indexes
{
    /// <summary>
    /// Holds the single-number rating of the active partition and its adaptation-term results, each
    /// value with the name, superscript and subscript parts used to display it.
    /// </summary>
    public class IndexesGlobalVM : MainVMPartBase
    {
        /// <summary>
        /// Only forwards mainVM to the base class. Until the setters are used, strings are empty,
        /// values are 0 and elements are null, through the field initializers and defaults below.
        /// </summary>
        public IndexesGlobalVM(IsolationMainVM mainVM) : base(mainVM)
        {
        }

        /// <summary>
        /// Like every property here, the setter raises PropertyChanged without comparing against
        /// the old value, so repeated assignments still refresh bindings.
        /// </summary>
        public string IndexName
        {
            get { return _indexName; }
            set { _indexName = value; OnPropertyChanged(nameof(IndexName)); }
        }

        public string IndexSuperscript
        {
            get { return _indexSuperscript; }
            set { _indexSuperscript = value; OnPropertyChanged(nameof(IndexSuperscript)); }
        }

        public string IndexSuperscriptC
        {
            get { return _indexSuperscriptC; }
            set { _indexSuperscriptC = value; OnPropertyChanged(nameof(IndexSuperscriptC)); }
        }

        public string IndexSuperscriptC_50_3150
        {
            get { return _indexSuperscriptC_50_3150; }
            set { _indexSuperscriptC_50_3150 = value; OnPropertyChanged(nameof(IndexSuperscriptC_50_3150)); }
        }

        public string IndexSuperscriptC_50_5000
        {
            get { return _indexSuperscriptC_50_5000; }
            set { _indexSuperscriptC_50_5000 = value; OnPropertyChanged(nameof(IndexSuperscriptC_50_5000)); }
        }

        public string IndexSuperscriptCtr
        {
            get { return _indexSuperscriptCtr; }
            set { _indexSuperscriptCtr = value; OnPropertyChanged(nameof(IndexSuperscriptCtr)); }
        }

        public string IndexSuperscriptCtr_50_5000
        {
            get { return _indexSuperscriptCtr_50_5000; }
            set { _indexSuperscriptCtr_50_5000 = value; OnPropertyChanged(nameof(IndexSuperscriptCtr_50_5000)); }
        }

        /// <summary>
        /// This is the field that the Index setter passes by ref to FormatIndex. A comma added
        /// there bypasses this setter, so bound views see it only on their next read.
        /// </summary>
        public string IndexSubscript
        {
            get { return _indexSubscript; }
            set { _indexSubscript = value; OnPropertyChanged(nameof(IndexSubscript)); }
        }

        public string IndexSubscriptC
        {
            get { return _indexSubscriptC; }
            set { _indexSubscriptC = value; OnPropertyChanged(nameof(IndexSubscriptC)); }
        }

        public string IndexSubscriptC_50_3150
        {
            get { return _indexSubscriptC_50_3150; }
            set { _indexSubscriptC_50_3150 = value; OnPropertyChanged(nameof(IndexSubscriptC_50_3150)); }
        }

        public string IndexSubscriptC_50_5000
        {
            get { return _indexSubscriptC_50_5000; }
            set { _indexSubscriptC_50_5000 = value; OnPropertyChanged(nameof(IndexSubscriptC_50_5000)); }
        }

        public string IndexSubscriptCtr
        {
            get { return _indexSubscriptCtr; }
            set { _indexSubscriptCtr = value; OnPropertyChanged(nameof(IndexSubscriptCtr)); }
        }

        public string IndexSubscriptCtr_50_5000
        {
            get { return _indexSubscriptCtr_50_5000; }
            set { _indexSubscriptCtr_50_5000 = value; OnPropertyChanged(nameof(IndexSubscriptCtr_50_5000)); }
        }

        public double IndexValue
        {
            get { return _indexValue; }
            set { _indexValue = value; OnPropertyChanged(nameof(IndexValue)); }
        }

        public double IndexValueC
        {
            get { return _indexValueC; }
            set { _indexValueC = value; OnPropertyChanged(nameof(IndexValueC)); }
        }

        public double IndexValueC_50_3150
        {
            get { return _indexValueC_50_3150; }
            set { _indexValueC_50_3150 = value; OnPropertyChanged(nameof(IndexValueC_50_3150)); }
        }

        public double IndexValueC_50_5000
        {
            get { return _indexValueC_50_5000; }
            set { _indexValueC_50_5000 = value; OnPropertyChanged(nameof(IndexValueC_50_5000)); }
        }

        public double IndexValueC_100_3150
        {
            get { return _indexValueC_100_3150; }
            set { _indexValueC_100_3150 = value; OnPropertyChanged(nameof(IndexValueC_100_3150)); }
        }

        public double IndexValueCtr
        {
            get { return _indexValueCtr; }
            set { _indexValueCtr = value; OnPropertyChanged(nameof(IndexValueCtr)); }
        }

        public double IndexValueCtr_50_3150
        {
            get { return _indexValueCtr_50_3150; }
            set { _indexValueCtr_50_3150 = value; OnPropertyChanged(nameof(IndexValueCtr_50_3150)); }
        }

        public double IndexValueCtr_50_5000
        {
            get { return _indexValueCtr_50_5000; }
            set { _indexValueCtr_50_5000 = value; OnPropertyChanged(nameof(IndexValueCtr_50_5000)); }
        }

        public double IndexValueCtr_100_5000
        {
            get { return _indexValueCtr_100_5000; }
            set { _indexValueCtr_100_5000 = value; OnPropertyChanged(nameof(IndexValueCtr_100_5000)); }
        }
        /// <summary>
        /// Each element property is paired with one subscript field through FormatIndex. Index goes
        /// with _indexSubscript, IndexC with _indexSubscriptC, and the same pattern holds for the
        /// rest.
        /// </summary>
        public IndexElement? Index
        {
            get { return _index; }
            // Setting an index element also runs FormatIndex, which may change the element's own
            // Subscript, so assigning the same element twice can change its label twice.
            set { _index = value; FormatIndex(_index, ref _indexSubscript); OnPropertyChanged(nameof(Index)); }
        }

        public IndexElement? IndexC
        {
            get { return _indexC; }
            set { _indexC = value; FormatIndex(_indexC, ref _indexSubscriptC); OnPropertyChanged(nameof(IndexC)); }
        }

        public IndexElement? IndexC_50_3150
        {
            get { return _indexC_50_3150; }
            set { _indexC_50_3150 = value; FormatIndex(_indexC_50_3150, ref _indexSubscriptC_50_3150); OnPropertyChanged(nameof(IndexC_50_3150)); }
        }

        public IndexElement? IndexC_50_5000
        {
            get { return _indexC_50_5000; }
            // The subscript is formatted from the value just assigned,
            // and the result goes into the C 50-5000 subscript field.
            set { _indexC_50_5000 = value; FormatIndex(_indexC_50_5000, ref _indexSubscriptC_50_5000); OnPropertyChanged(nameof(IndexC_50_5000)); }
        }

        public IndexElement? IndexCtr
        {
            get { return _indexCtr; }
            set { _indexCtr = value; FormatIndex(_indexCtr, ref _indexSubscriptCtr); OnPropertyChanged(nameof(IndexCtr)); }
        }

        public IndexElement? IndexCtr_50_5000
        {
            get { return _indexCtr_50_5000; }
            // The subscript here is also formatted from the value
            // just assigned.
            set { _indexCtr_50_5000 = value; FormatIndex(_indexCtr_50_5000, ref _indexSubscriptCtr_50_5000); OnPropertyChanged(nameof(IndexCtr_50_5000)); }
        }
        /// <summary>
        /// Marks an index as weighted by appending "w" to its Subscript unless its full name
        /// already ends in "w". A null index leaves everything unchanged.
        /// </summary>
        private void FormatIndex(IndexElement? index, ref string indexSubScript){
            // A null element still raises the property's change notice in the caller. However, a
            // comma already added to the subscript field stays there, because nothing here removes
            // it.
            if (index != null)
            {
                // The FullName check is what keeps "w" from being added twice. The check holds
                // only if FullName reflects the updated Subscript.
                if (!index.FullName.EndsWith("w"))
                {
                    // The comma goes onto the view-model's subscript string, while the "w" goes
                    // onto the element itself. With an empty element subscript, no separator is
                    // added.
                    if (!string.IsNullOrEmpty(index.Subscript))
                        indexSubScript += ",";
                    // IndexElement is a reference type, so this changes the shared element, and
                    // every other holder of it sees the added "w". For example, suppose an element
                    // has Subscript "n" and a FullName not ending in "w", and _indexSubscript is
                    // empty. Then _indexSubscript becomes "," and the element's Subscript becomes
                    // "nw". A second such element assigned later adds another comma, giving ",,".
                    index.Subscript += "w";
                }
            }
        }
        /// <summary>
        /// These stay 0 until assigned, so a view reading them before any calculation shows 0
        /// rather than NaN.
        /// </summary>
        double _indexValue, _indexValueC, _indexValueC_50_3150, _indexValueC_50_5000, _indexValueC_100_3150;
        double _indexValueCtr, _indexValueCtr_50_3150, _indexValueCtr_50_5000, _indexValueCtr_100_5000;

        /// <summary>
        /// Strings start empty rather than null, so display bindings and the string concatenation
        /// in FormatIndex work before any value has been set.
        /// </summary>
        string _indexName = string.Empty;
        string _indexSuperscript = string.Empty;
        string _indexSuperscriptC = string.Empty, _indexSuperscriptC_50_3150 = string.Empty, _indexSuperscriptC_50_5000 = string.Empty;
        string _indexSuperscriptCtr = string.Empty, _indexSuperscriptCtr_50_5000 = string.Empty;

        string _indexSubscript = string.Empty;
        string _indexSubscriptC = string.Empty, _indexSubscriptC_50_3150 = string.Empty, _indexSubscriptC_50_5000 = string.Empty;
        string _indexSubscriptCtr = string.Empty, _indexSubscriptCtr_50_5000 = string.Empty;

        /// <summary>
        /// Elements stay null until assigned. FormatIndex skips null, so only a non-null assignment
        /// can change a subscript.
        /// </summary>
        IndexElement? _index;
        IndexElement? _indexC, _indexC_50_3150, _indexC_50_5000;
        IndexElement? _indexCtr, _indexCtr_50_5000;
    }
}
