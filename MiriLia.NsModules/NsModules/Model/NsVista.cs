namespace MiriLia.NsModules.Model
{
    /// <summary>An analysis window of a project opened on one of its measurements.</summary>
    public class NsVista : NsVistaBase
    {
        /// <summary>The unit of the levels the window shows.</summary>
        public Db.UnitàDiMisura UnitàDiMisura { get; set; }
    }
}
