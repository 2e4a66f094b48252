namespace SolvoDor
{
    /// <summary>
    /// Unità immobiliare riportata nel report.
    /// </summary>
    public class LegacyUnitReview
    {
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public int Floor { get; set; }

        public string ClasseEdificio { get; set; } = string.Empty;
    }
}
