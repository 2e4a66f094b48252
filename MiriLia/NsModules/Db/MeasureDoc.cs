namespace MiriLia.NsModules.Db
{
    /// <summary>
    /// Metadata of one stored measurement.
    /// </summary>
    public class MeasureDoc
    {
        public string Id { get; set; }
        public string measureId { get; set; }
        public string name { get; set; }
    }
}
