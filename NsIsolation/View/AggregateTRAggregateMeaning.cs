/*
 * Supplies a grid aggregate that ignores the grouped items and returns the given table's
 * AggregateMeaningText, read each time the expression runs.
 */
using System.Linq.Expressions;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.View
{
    public class AggregateTRAggregateMeaning : AggregateFunction<DinamicaSpectreValue, string>
    {
        public AggregateTRAggregateMeaning(ReverbTableVM table)
        {
            AggregationExpression = items => table.AggregateMeaningText;
        }
    }
}
