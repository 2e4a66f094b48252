namespace MiriLia.NsModules.ResourceDictionaries
{
    /// <summary>A window left open (not modal) that its opener can close.</summary>
    public interface ICloseableWindow
    {
        void Close();
    }
}
