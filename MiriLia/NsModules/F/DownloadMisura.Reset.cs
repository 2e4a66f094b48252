namespace MiriLia.NsModules.F
{
    public static partial class DownloadMisura
    {
        /// <summary>Forgets the slices already fetched, so a new download of a session asks for them again.</summary>
        public static void Reset()
        {
            _queryList.Clear();
        }
    }
}
