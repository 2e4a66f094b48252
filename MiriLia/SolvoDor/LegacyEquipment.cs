using System;
using System.Drawing;

namespace SolvoDor
{
    /// <summary>
    /// Classe usata per riportare le misure di livelli di rumore equivalenti e di indice di livello di rumore equivalente, riconducibili ad un'unica macchina o impianto.
    /// </summary>
    public class LegacyEquipment: LegacyBuildingReport
    {


        /// <summary>
        /// Livello rumorosità equivalente massimo ponderato LAS
        /// </summary>
        public double LAS { get; set; }

        /// <summary>
        /// Livello rumorosità equivalente massimo ponderato LAF
        /// </summary>
        public double LAF { get; set; }


        /// <summary>
        /// Livello rumorosità equivalente ponderato A
        /// </summary>
        public double LAeq { get; set; }

        /// <summary>
        /// Livello di rumorosità ambientale
        /// </summary>
        public double LAS_nT { get; set; }

        /// <summary>
        /// Livello di rumorosità ambientale
        /// </summary>
        public double LAF_nT { get; set; }

        /// <summary>
        /// Livello di rumorosità ambientale
        /// </summary>
        public double LAeq_nT { get; set; }

        
        /// <summary>
        /// Livello di rumorosità residua
        /// </summary>
        public double LAS_n { get; set; }

        /// <summary>
        /// Livello di rumorosità residua
        /// </summary>
        public double LAF_n { get; set; }

        /// <summary>
        /// Livello di rumorosità residua
        /// </summary>
        public double LAeq_n { get; set; }

        /// <summary>
        /// Livello rumorosità equivalente massimo ponderato LCS
        /// </summary>
        public double LCS { get; set; }

        /// <summary>
        /// Livello rumorosità equivalente massimo ponderato LCF
        /// </summary>
        public double LCF { get; set; }

        /// <summary>
        /// Livello rumorosità equivalente ponderato LCeq
        /// </summary>
        public double LCeq { get; set; }

        /// <summary>
        /// Livello di rumorosità ambientale
        /// </summary>
        public double LCS_nT { get; set; }

        /// <summary>
        /// Livello di rumorosità ambientale
        /// </summary>
        public double LCF_nT { get; set; }

        /// <summary>
        /// Livello di rumorosità ambientale
        /// </summary>
        public double LCeq_nT { get; set; }


        /// <summary>
        /// Livello di rumorosità residua
        /// </summary>
        public double LCS_n { get; set; }

        /// <summary>
        /// Livello di rumorosità residua
        /// </summary>
        public double LCF_n { get; set; }

        /// <summary>
        /// Livello di rumorosità residua
        /// </summary>
        public double LCeq_n { get; set; }

        /// <summary>
        /// Percentile
        /// </summary>
        public string Lxy { get; set; } = string.Empty;

        /// <summary>
        /// Posizionamento del percentile richiesto
        /// </summary>
        public int LxyValue_index { get; set; }

        /// <summary>
        /// Valore del percentile richiesto
        /// </summary>
        public double[] LxyValues { get; set; } = Array.Empty<double>();

        /// <summary>
        /// Rappresentazione grafica della misura in bande
        /// </summary>
        public Bitmap? Grafico { get; set; }

        /// <summary>
        /// Contiene i valori in bande per ciascuna misura
        /// </summary>
        public double[] Bands { get; set; } = Array.Empty<double>();





    }
}
