namespace MiriLia.NsUtility
{
    public class Room
    {
        /// <summary>Surface in m².</summary>
        public double Area { get; set; }
        /// <summary>Volume in m³.</summary>
        public double Volume { get; set; }
    }
}
