using MiriLia.NsUtility;

namespace MiriLia.NsModules.Interfaces
{
    /// <summary>
    /// One tonal component: its band, when it is active and its level.
    /// </summary>
    public class SingolaTonale
    {
        public double Band { get; set; }
        public IntervalloDateTime IntervalloAttivazione { get; set; }
        /// <summary>Length of the measurement interval in seconds.</summary>
        public int DurataIntervalloMisura { get; set; }
        /// <summary>Duration of the source in seconds.</summary>
        public double DurataSorgente { get; set; }
        public double Intensità { get; set; }
        public double Phon { get; set; }
        public int ValoreSpicco { get; set; }
        public string SorgenteId { get; set; }
        public MetodoCalcoloTonale Metodo { get; set; }
        public List<Intervallo<double>> FasceFrequenza { get; set; }
        /// <summary>Set when the component is confirmed.</summary>
        public bool Confermata { get; set; }
        /// <summary>Name of the time slot the component was confirmed in.</summary>
        public string FasciaOrariaName { get; set; }
        /// <summary>Seconds in which the component is active.</summary>
        public double DurataComplessiva => IntervalloAttivazione.Durata.TotalSeconds;

        /// <summary>Confirms the component for the time slot of fasce it starts in, whose corrected level then takes its Kt (and Kb).</summary>
        public void Conferma(List<FasciaOraria> fasce)
        {
            FasciaOrariaName = FasciaOraria.GetFasciaOraria(IntervalloAttivazione.Start, fasce)?.Name;
            Confermata = true;
        }
    }
}
