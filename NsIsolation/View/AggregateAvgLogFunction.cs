/*
 * Supplies a Telerik grid aggregate that, for a group of spectrum values, does not compute
 * anything from the items but returns a value already stored in the view model's aggregate table.
 * The group's key picks the table row and the band given at construction picks the entry within
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.View
{
    // Do a custom aggregation function to show the average of log values
    // The base aggregation function is AggregateFunction<TSource, TResult> where TSource is SpectreValue and TResult is double
    public class AggregateAvgLogFunction : AggregateFunction<SpectreValue, Double>
    {
        AnalisiVM _vm;
        double _band;
        public AggregateAvgLogFunction(AnalisiVM vm, double band) : base()
        {
            // The lambda reads _vm and _band when the grid evaluates it, so assigning them after
            // it is fine.
            AggregationExpression = items => AggregateAvgLog(items);
            _vm = vm;
            _band = band;
        }
        private Double AggregateAvgLog(IEnumerable<SpectreValue> items)
        {
            // Stays 0 for null or empty items, a negative band, an ungrouped sequence or a key
            // absent from the table.
            double result = 0;
            if (items != null && items.Count() > 0)
            {
                if (_band >= 0)
                {
                    // Only grouped data carries a key, so a plain sequence leaves the result at 0.
                    var it = items as IGrouping<LevelsPlotEnum, SpectreValue>;
                    if (it != null)
                    {
                        if (_vm.Levels.Table.TableAggregate?.ContainsKey((int)it.Key) == true)
                        {
                            result = _vm.Levels.Table.TableAggregate[(int)it.Key].Values[_band];
                        }
                        ;
                    }
                    ;
                }
                ;
            }
            ;
            return result;
        }
    }
}
