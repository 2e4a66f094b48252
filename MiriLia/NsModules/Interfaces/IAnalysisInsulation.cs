/*
 * Declares the insulation calculations over band arrays. The forms that take Lemittente use it
 * with Lricevente, Lfondo and tempiDiRiverbero. Lprimo_n, Lprimo_nT and Ln work without
 * Lemittente. Several methods also read a BuildingPartition. Most _Oct forms start from a
 * third-octave array, and ReferencePlot, C1 and C2 compare a band dictionary with reference values
 * keyed by band.
 */
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Interfaces
{
    /// <summary>
    /// Insulation quantities per band (levels in dB, reverberation times in ms), their octave
    /// values and the single-number rating of ISO 717.
    /// </summary>
    public interface IAnalysisInsulation
    {
        double A0L { get; }
        double A0D { get; }
        double T0D { get; }
        /// <summary>
        /// A0L, A0D and T0D can only be read, while these three settable counterparts can be
        /// changed.
        /// </summary>
        double A0Lvalue { get; set; }
        double A0Dvalue { get; set; }
        double T0Dvalue { get; set; }
        double ReferenceFrequency { get; set; }
        Room Ricevente { get; set; }
        Room Emittente { get; set; }
        /// <summary>
        /// VerificaSogliaDifferenza returns one bool for whole arrays, not one per band.
        /// </summary>
        double SogliaDifferenza1 { get; set; }
        double SogliaDifferenza2 { get; set; }
        double SogliaDifferenzaMin { get; set; }
        bool VerificaSogliaDifferenza(double[] Lricevente, double[] Lfondo);
        double[] R(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero);
        /// <summary>
        /// Rprimo, Rprimo45 and Rprimo_trs take the same inputs as R plus the partition.
        /// </summary>
        double[] Rprimo(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition);
        double[] Rprimo45(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition);
        double[] Rprimo_trs(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition);
        double[] Dn(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero);
        double[] Dne(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero);
        double[] DnT(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero);
        double[] Dls_2m_n_T(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero);
        double[] Dls_2m_n(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition);
        /// <summary>
        /// Only Lprimo_nT and Ln of these three add the partition.
        /// </summary>
        double[] Lprimo_n(double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero);
        double[] Lprimo_nT(double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition);
        double[] Ln(double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition);
        double[] Rprimo_Oct(double[] thirdValues);
        double[] Rprimo45_Oct(double[] thirdValues);
        double[] DnT_Oct(double[] thirdValues);
        double[] Lprimo_n_Oct(double[] thirdValues);
        double[] Lprimo_nT_Oct(double[] thirdValues);
        /// <summary>
        /// Unlike the other _Oct forms, these two take the raw level arrays instead of a
        /// third-octave result.
        /// </summary>
        double[] Dls_2m_n_T_Oct(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero);
        double[] Dls_2m_n_Oct(double[] Lemittente, double[] Lricevente, double[] Lfondo, double[] tempiDiRiverbero, BuildingPartition partition);
        /// <summary>
        /// Besides the returned dictionary, the sum comes back through the out parameter; callers
        /// that omit maxScostamento get 32.
        /// </summary>
        Dictionary<double, double> ReferencePlot(out double sommaSfavorevoli, Dictionary<double, double> index, Dictionary<double, InsulationReferenceValues> reference, bool isThird, double maxScostamento = 32, bool sfavorevoleSeEccede = false);
        /// <summary>
        /// C1 and C2 share one signature and return whole numbers; the C50, C5000 and isCalpestio
        /// flags default to false.
        /// </summary>
        int C1(double Xw, Dictionary<double, double> X, Dictionary<double, InsulationReferenceValues> reference, bool isThird, bool C50 = false, bool C5000 = false, bool isCalpestio = false);
        int C2(double Xw, Dictionary<double, double> X, Dictionary<double, InsulationReferenceValues> reference, bool isThird, bool C50 = false, bool C5000 = false, bool isCalpestio = false);
    }
}
