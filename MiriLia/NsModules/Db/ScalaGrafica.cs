namespace MiriLia.NsModules.Db
{
    /// <summary>Scale of a chart's level axis.</summary>
    public enum ScalaGrafica
    {
        Lineare,
        Logaritmica,
    }
}
