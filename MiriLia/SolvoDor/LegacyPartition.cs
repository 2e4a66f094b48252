using System.Collections.Generic;

namespace SolvoDor
{

    /// <summary>
    /// Classe usata per riportare le misure in facciata
    /// </summary>
    public class LegacyPartition: LegacyBuildingReport
    {


        /// <summary>
        /// Valore di indice di riferimento dalla normativa
        /// </summary>
        public LegacyIndex? NormativaIndex { get; set; }


        /// <summary>
        /// Tipo di misura. Partition, ImpactSound, AirborneSound.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type { get; set; } = string.Empty;



        /// <summary>
        /// Valori unici per modellare indici provenienti dalla misura che possono essere filtrati
        /// </summary>
        public Dictionary<string, Dictionary<string, LegacyIndex>> Indexes { get; set; } = new Dictionary<string, Dictionary<string, LegacyIndex>>();
    }

  
}
