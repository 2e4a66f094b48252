namespace MiriLia.NsModules.ResourceDictionaries
{
    /// <summary>
    /// The library's strings by name (callers write <c>LoadString(nameof(Resources.X))</c>); each reads its own key.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Each property name is its resource key, so renaming a property changes the key it reads.
        /// The string is looked up again on every access.
        /// </summary>
        public static string AssegnaMisureHeader => Utility.LoadString(nameof(AssegnaMisureHeader));
        public static string DownloadMeasureBusyMessage => Utility.LoadString(nameof(DownloadMeasureBusyMessage));
        public static string EmitterLabel => Utility.LoadString(nameof(EmitterLabel));
        public static string ReceiverBgnLabel => Utility.LoadString(nameof(ReceiverBgnLabel));
        public static string ReceiverLabel => Utility.LoadString(nameof(ReceiverLabel));
        public static string ReverberationLabel => Utility.LoadString(nameof(ReverberationLabel));
        public static string SelectPartitionOrPosition => Utility.LoadString(nameof(SelectPartitionOrPosition));
        public static string SetMisuraNotAllowedSummary => Utility.LoadString(nameof(SetMisuraNotAllowedSummary));
    }
}
