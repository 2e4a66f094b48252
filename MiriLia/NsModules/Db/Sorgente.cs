using MiriLia.NsUtility;

namespace MiriLia.NsModules.Db
{
    /// <summary>
    /// A noise source: the time intervals in which it is active.
    /// </summary>
    public class Sorgente
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<IntervalloDateTime> Intervalli { get; set; } = new List<IntervalloDateTime>();

        /// <summary>
        /// The interval that holds the instant (bounds included), null when none does.
        /// </summary>
        public IntervalloDateTime GetIntervallo(DateTime istante)
        {
            return Intervalli?.FirstOrDefault(i => i.Start <= istante && istante <= i.End);
        }
    }
}
