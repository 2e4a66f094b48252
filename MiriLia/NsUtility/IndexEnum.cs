using System.ComponentModel;

namespace MiriLia.NsUtility;

/// <summary>
/// The single-number quantities of building acoustics (UNI EN ISO 16283, 717, 16032/10052); the
/// description is the symbol the standards and the settings use.
/// </summary>
public enum IndexEnum
{
    [Description("R")] R,
    [Description("R'")] RPrime,
    [Description("R'45")] RPrime45,
    [Description("R't,rs")] RPrimetrs,
    [Description("Dn")] Dn,
    [Description("DnT")] DnT,
    [Description("Dne")] Dne,
    [Description("D2m,n")] D2mn,
    [Description("D2m,nT")] D2mnT,
    [Description("Dtr2m,nT")] Dtr2mn,
    [Description("Dtr,2m,2")] Dtr2mn2,
    [Description("Dls,2m,n")] Dls2mn,
    [Description("Dls,2m,nT")] Dls2mnT,
    [Description("Ln")] Ln,
    [Description("L'n")] LPrimen,
    [Description("L'nT")] LPrimenT,
    [Description("LASmax")] RasMax,
    [Description("LAeq")] Raeq,
    // Variants the octave values are kept under their class index (ToClassKey).
    BARRIER_INS,
    BARRIER_INS_D,
    BARRIER_INS_N,
    ISOLATION_OF_FACADE_SPACE,
    DNT_LAMAX,
    // DnT,w with C (DnT) or Ctr (DnTr) over the extended ranges of UNI EN ISO 717-1 (the report shows their columns).
    DnT50_3150,
    DnT50_5000,
    DnT100_5000,
    DnTr50_3150,
    DnTr50_5000,
    DnTr100_5000,
}

public static class IndexEnumExtension
{
    /// <summary>
    /// The kind of noise an index rates: airborne between rooms, impact, facade, or the absolute
    /// levels of building services.
    /// </summary>
    public static NoiseType ToNoiseType(this IndexEnum index) => index switch
    {
        IndexEnum.Ln or IndexEnum.LPrimen or IndexEnum.LPrimenT => NoiseType.Impact,
        IndexEnum.D2mn or IndexEnum.D2mnT or IndexEnum.Dtr2mn or IndexEnum.Dtr2mn2
            or IndexEnum.Dls2mn or IndexEnum.Dls2mnT or IndexEnum.RPrime45 or IndexEnum.RPrimetrs
            or IndexEnum.BARRIER_INS or IndexEnum.BARRIER_INS_D or IndexEnum.BARRIER_INS_N
            or IndexEnum.ISOLATION_OF_FACADE_SPACE => NoiseType.Facade,
        IndexEnum.RasMax => NoiseType.AssoluteImpactNoiseLevel,
        IndexEnum.Raeq => NoiseType.AbsoluteContinuousNoiseLevel,
        _ => NoiseType.Airborne,
    };

    /// <summary>
    /// Level indexes (impact and service equipment) must stay at or below their limit; insulation
    /// indexes must reach it.
    /// </summary>
    public static bool IsLevel(this IndexEnum index) => index.ToNoiseType() is NoiseType.Impact
        or NoiseType.AssoluteImpactNoiseLevel or NoiseType.AbsoluteContinuousNoiseLevel;

    /// <summary>The index whose values a variant shares (as the octave values keep them); otherwise the index itself.</summary>
    public static IndexEnum ToClassKey(this IndexEnum index) => index switch
    {
        IndexEnum.BARRIER_INS or IndexEnum.ISOLATION_OF_FACADE_SPACE => IndexEnum.Dls2mn,
        IndexEnum.BARRIER_INS_D or IndexEnum.BARRIER_INS_N => IndexEnum.Dls2mnT,
        IndexEnum.DNT_LAMAX => IndexEnum.DnT,
        _ => index,
    };

    /// <summary>The index whose symbol is the given code, or null when no index has it.</summary>
    public static IndexEnum? FromDescription(string code) =>
        Enum.GetValues<IndexEnum>().Where(i => i.ToDescription() == code).Select(i => (IndexEnum?)i).FirstOrDefault();
}
