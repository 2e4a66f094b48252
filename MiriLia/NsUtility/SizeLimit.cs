namespace MiriLia.NsUtility
{
    /// <summary>Size bounds of a chart axis area in pixels (null: free) and its padding.</summary>
    public class SizeLimit
    {
        public int? min { get; set; }
        public int? max { get; set; }
        public int? pad { get; set; }
    }
}
