// Stands in for Telerik UI for WPF: the aggregate functions that grid columns show in their footers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Telerik.Windows.Data
{
    public abstract class AggregateFunction
    {
        /// <summary>The format the result is shown with, e.g. "{0:F1}".</summary>
        public string ResultFormatString { get; set; }

        /// <summary>The aggregate of the items.</summary>
        internal abstract object Evaluate(IEnumerable items);

        /// <summary>The aggregate of the items, formatted with ResultFormatString.</summary>
        internal string EvaluateText(IEnumerable items)
        {
            object result = Evaluate(items);
            return string.IsNullOrEmpty(ResultFormatString) ? result?.ToString() : string.Format(ResultFormatString, result);
        }
    }

    /// <summary>An aggregate computed by AggregationExpression over the items of type TElement.</summary>
    public class AggregateFunction<TElement, TResult> : AggregateFunction
    {
        private Expression<Func<IEnumerable<TElement>, TResult>> _aggregationExpression;
        private Func<IEnumerable<TElement>, TResult> _compiled;

        public Expression<Func<IEnumerable<TElement>, TResult>> AggregationExpression
        {
            get => _aggregationExpression;
            set
            {
                _aggregationExpression = value;
                _compiled = value?.Compile();
            }
        }

        internal override object Evaluate(IEnumerable items)
            => _compiled == null ? null : _compiled(items as IEnumerable<TElement> ?? items.OfType<TElement>());
    }
}
