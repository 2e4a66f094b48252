namespace MiriLia.NsModules.Model
{
    public partial class NsVista
    {
        /// <summary>True when the window shows the minimum-spectrum series (its first measurement is that series).</summary>
        public bool IsMinimalSpectre => FirstMisuraAssociata?.Metadata?.measureId == Db.TimeSerie.NAME_SERIE_MINIMALSPECTRE;
    }
}
