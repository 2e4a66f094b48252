namespace MiriLia.NsUtility
{
    /// <summary>
    /// Values of one band for the insulation rating (ISO 717-1/-2): the reference curve in
    /// third-octave and octave bands and the sound spectra of the adaptation terms C and Ctr.
    /// </summary>
    public class InsulationReferenceValues
    {
        public double Third { get; set; }
        public double Octave { get; set; }
        public double C { get; set; }
        public double C_50_3150 { get; set; }
        public double C_50_5000 { get; set; }
        public double Ctr { get; set; }
        public double Ctr_50_5000 { get; set; }
        public double OctaveC { get; set; }
        public double OctaveC_50_3150 { get; set; }
        public double OctaveC_50_5000 { get; set; }
        public double OctaveCtr { get; set; }
        public double OctaveCtr_50_5000 { get; set; }
    }
}
