namespace MiriLia.NsModules.View
{
    /// <summary>Where the events table's selection moves to.</summary>
    public enum NavigationEnum
    {
        Previous,
        Next,
    }
}
