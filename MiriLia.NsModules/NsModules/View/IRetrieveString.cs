/*
 * Returns a string obtained from a title, a label and an initial value.
 */
namespace MiriLia.NsModules.View
{
    public interface IRetrieveString
    {
        string DoRetrieve(string title, string label, string initial);
    }
}
