namespace MiriLia.NsModules.Interfaces
{
    /// <summary>
    /// Parameters of one band for the equal-loudness formulas (ISO 226): exponent αf, magnitude
    /// Lu, hearing threshold Tf and, for the 1987 form, bf.
    /// </summary>
    public class LpParameters
    {
        public double Alfa_f { get; set; }
        public double Lu { get; set; }
        public double Tf { get; set; }
        public double bf { get; set; }
    }
}
