namespace MiriLia.NsUtility
{
    public static class IO
    {
        /// <summary>The bytes written into the stream.</summary>
        public static byte[] GetBuffer(MemoryStream stream) => stream.ToArray();
    }
}
