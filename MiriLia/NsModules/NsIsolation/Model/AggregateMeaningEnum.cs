/*
 * Four meanings an aggregate value can have, with None as default.
 */
namespace MiriLia.NsModules.NsIsolation.Model {
    public enum AggregateMeaningEnum {
        None, Recorded, Calculated, SelectedDyanmic
    }
}
