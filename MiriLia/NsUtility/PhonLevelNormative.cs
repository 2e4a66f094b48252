namespace MiriLia.NsUtility
{
    /// <summary>
    /// Standard of the equal-loudness curves (ISO 226 editions) and other reference standards.
    /// </summary>
    public enum PhonLevelNormative
    {
        Lkeq_nmedia_1987_655,
        ISO2003_226,
        ISO2023_226,
        UK_DMRB_UKDMRB_2019
    }
}
