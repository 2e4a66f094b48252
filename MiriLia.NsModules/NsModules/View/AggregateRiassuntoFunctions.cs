using MiriLia.NsModules.Db;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.View
{
    /// <summary>Footer of a LAeP column of the sources summary: the rows' Leq together, weighted by activation time.</summary>
    public class AggregateLeqFunction : AggregateFunction<RiassuntoElement, double>
    {
        public AggregateLeqFunction(string parametroId)
        {
            AggregationExpression = items => RiassuntoElement.LeqComplessivo(items, parametroId);
        }
    }

    /// <summary>Footer of a LAFMax column: the highest level of the rows (0 when none).</summary>
    public class AggregateMaxFunction : AggregateFunction<RiassuntoElement, double>
    {
        public AggregateMaxFunction(string parametroId)
        {
            AggregationExpression = items => RiassuntoElement.Estremo(items, parametroId, true).GetValueOrDefault().Livello;
        }
    }

    /// <summary>Footer of a LAFMin column: the lowest level of the rows (0 when none).</summary>
    public class AggregateMinFunction : AggregateFunction<RiassuntoElement, double>
    {
        public AggregateMinFunction(string parametroId)
        {
            AggregationExpression = items => RiassuntoElement.Estremo(items, parametroId, false).GetValueOrDefault().Livello;
        }
    }

    /// <summary>Footer of the LAFMax instant column: the instant of the highest level.</summary>
    public class AggregateTimeMaxFunction : AggregateFunction<RiassuntoElement, DateTime?>
    {
        public AggregateTimeMaxFunction(string parametroId)
        {
            AggregationExpression = items => Istante(items, parametroId);
        }

        private static DateTime? Istante(IEnumerable<RiassuntoElement> items, string parametroId) => RiassuntoElement.Estremo(items, parametroId, true)?.Istante;
    }

    /// <summary>Footer of the LAFMin instant column: the instant of the lowest level.</summary>
    public class AggregateTimeMinFunction : AggregateFunction<RiassuntoElement, DateTime?>
    {
        public AggregateTimeMinFunction(string parametroId)
        {
            AggregationExpression = items => Istante(items, parametroId);
        }

        private static DateTime? Istante(IEnumerable<RiassuntoElement> items, string parametroId) => RiassuntoElement.Estremo(items, parametroId, false)?.Istante;
    }

    /// <summary>Footer of a duration column: the rows' total activation time (attivazioni) or total duration.</summary>
    public class AggregateDurataFunction : AggregateFunction<RiassuntoElement, TimeSpan>
    {
        public AggregateDurataFunction(bool attivazioni)
        {
            AggregationExpression = items => RiassuntoElement.Durata(items, attivazioni);
        }
    }
}
