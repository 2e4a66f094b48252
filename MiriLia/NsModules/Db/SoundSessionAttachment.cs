namespace MiriLia.NsModules.Db
{
    /// <summary>A file that came with a sound session (an audio recording, a reverberation export…).</summary>
    public class SoundSessionAttachment
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        /// <summary>"WAV", "REVERBERATION"…</summary>
        public string Type { get; set; }
        public byte[] Attachment { get; set; }
        public SoundSessionAttachmentMetadata Metadata { get; set; }
    }

    public class SoundSessionAttachmentMetadata
    {
        /// <summary>The source positions the instrument wrote for the file.</summary>
        public string[] SourcePosition { get; set; }
    }
}
