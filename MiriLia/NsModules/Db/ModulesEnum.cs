namespace MiriLia.NsModules.Db
{
    /// <summary>
    /// Which program or screen a view model serves: NS3 the environmental noise program, ANALISI
    /// the insulation program; the others name the isolation plots that share the spectral view models.
    /// </summary>
    public enum ModulesEnum
    {
        undefined,
        NS3,
        ANALISI,
        NsIsolation,
        Isolation,
        NS_ISOLATION,
        nsiso_processing,
    }
}
