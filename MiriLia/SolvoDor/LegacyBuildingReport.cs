namespace SolvoDor
{
    /// <summary>
    /// Dati comuni di partizione e impianto nel report: nome, descrizione, ambienti emittente e ricevente.
    /// </summary>
    public class LegacyBuildingReport
    {
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string SourceRoom { get; set; } = string.Empty;

        public string ReceiverRoom { get; set; } = string.Empty;

        /// <summary>
        /// Volume dell'ambiente ricevente (m³)
        /// </summary>
        public double ReceiverRoomVolume { get; set; }

        /// <summary>
        /// Superficie della partizione (m²)
        /// </summary>
        public double Area { get; set; }
    }
}
