/*
 * A Start and End of type T; Collapsed holds when the default equality comparer finds them equal.
 */
namespace MiriLia.NsUtility
{
    public class Intervallo<T>
    {
        public T Start { get; set; }
        public T End { get; set; }
        public bool Collapsed => EqualityComparer<T>.Default.Equals(Start, End);
    }
}
