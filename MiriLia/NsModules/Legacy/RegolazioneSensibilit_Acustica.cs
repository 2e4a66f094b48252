/*
 * Holds four double values for an acoustic sensitivity adjustment, with no logic or checks of its
 * own.
 */
using System;

namespace MiriLia.NsModules.Legacy
{
    public class RegolazioneSensibilitàAcustica
    {
        public Double Correzione { get; set; }

        public Double LivelloApplicato { get; set; }

        public Double MessaInPuntoPrima { get; set; }

        public Double MessaInPuntoDopo { get; set; }

    }
}
