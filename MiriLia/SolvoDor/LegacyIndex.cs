using System.Drawing;

namespace SolvoDor
{

    /// <summary>
    /// Rappresenta il risultato della misura a fronte della valutazione di conformità via indice singolare/frequenze
    /// </summary>
    public class LegacyIndex
    {

        /// <summary>
        /// Codice indice
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Descrizione dell'indice
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Valore riportato in norma
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Valore riportato in norma con l'applicazione di uno sconto C
        /// </summary>
        public double ValueC { get; set; }

        /// <summary>
        /// Valore riportato in norma con l'applicazione di uno sconto C50-3150
        /// </summary>
        public double? ValueC_50_3150 { get; set; } = 0;

        /// <summary>
        /// Valore riportato in norma con l'applicazione di uno sconto C50-5000
        /// </summary>
        public double? ValueC_50_5000 { get; set; } = 0;

        /// <summary>
        /// Valore riportato in norma con l'applicazione di uno sconto C100-5000
        /// </summary>
        public double? ValueC_100_5000 { get; set; } = 0;

        /// <summary>
        /// Valore riportato in norma con l'applicazione di uno sconto Ctr
        /// </summary>
        public double ValueCtr { get; set; }

        /// <summary>
        /// Valore riportato in norma con l'applicazione di uno sconto Ctr50-3150
        /// </summary>
        public double? ValueCtr_50_3150 { get; set; } = 0;

        /// <summary>
        /// Valore riportato in norma con l'applicazione di uno sconto Ctr50-5000
        /// </summary>
        public double? ValueCtr_50_5000 { get; set; } = 0;

        /// <summary>
        /// Valore riportato in norma con l'applicazione di uno sconto Ctr100-5000
        /// </summary>
        public double? ValueCtr_100_5000 { get; set; } = 0;

        /// <summary>
        /// Somma degli scarti sfavorevoli
        /// </summary>
        public double SumUntowardDev { get; set; }


        /// <summary>
        /// Rappresentazione grafica del valore di questo indice
        /// </summary>
        public Bitmap? Grafico { get; set; }

        /// <summary>
        /// Limite ammissibile
        /// </summary>
        public double? Limit { get; set; }

        /// <summary>
        /// Risultato conformità (1- conforme - -1 non conforme, Null nessuna valutazione)
        /// </summary>
        public int? Compliance { get; set; }

        /// <summary>
        /// Risultato label conformità (es. superato, non superato, conforme, non conforme, etc.)
        /// </summary>
        public string? ComplianceLabel { get; set; }

        /// <summary>
        /// Bande di frequenza
        /// </summary>
        public string[] Bands { get; set; } = new string[0];

        /// <summary>
        /// Valori in bande di frequenza
        /// </summary>
        public double[] BandsValues { get; set; } = new double[0];

        /// <summary>
        /// Riferimenti (Tabelle) in bande di frequenza
        /// </summary>
        public double[] BandsReferences { get; set; } = new double[0];

        /// <summary>
        /// Riferimenti (tabelle) aggiustati alpha e beta in bande di frequenza
        /// </summary>
        public double[] BandShiftedReferences { get; set; } = new double[0];

        /// <summary>
        /// Returns the per-band margin of the measured values over the shifted reference curve,
        /// band by band. For example, a band value of 52 against a shifted reference of 55 gives
        /// -3, an unfavourable deviation of 3.
        /// </summary>
        public double[] GetDifference()
        {
            // The result has exactly one entry per measured band. Empty BandsValues therefore
            // gives an empty array, whatever the references hold.
            double[] diffs = new double[BandsValues.Length];
            for (int i = 0; i < BandsValues.Length; i++)
            {
                // BandShiftedReferences must be at least as long as BandsValues. If it is shorter,
                // this line throws IndexOutOfRangeException, and extra reference entries are
                // ignored.
                diffs[i] = BandsValues[i] - BandShiftedReferences[i];
            }
            return diffs;
        }


    }
}
