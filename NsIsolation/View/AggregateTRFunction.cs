/*
 * Supplies a numeric grid aggregate for one band that ignores the grouped items and reads a
 * precomputed value from the analysis view model's reverberation tables. The table key follows the
 * time plot's Schroeder toggle, and any exception is logged and yields 0.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using MiriLia.NsUtility;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.View
{
    public class AggregateTRFunction: AggregateFunction<DinamicaSpectreValue, double>
    {
        private readonly ReverbAnalisiVM _vm;
        private readonly double _band;
        private readonly BaseLogged _log = new();

        public AggregateTRFunction(ReverbAnalisiVM vm, double band)
        {
            AggregationExpression = items => AggregateTR(items);
            _vm = vm;
            _band = band;
        }

        private double AggregateTR(IEnumerable<DinamicaSpectreValue> items)
        {
            double result = 0;
            try
            {
                int aggIndex = ReverbTableVM.GetAggIndex(_vm.TimePlot.ShowSchroeder);
                // The active table wins, and the equipment table is read only when the active one
                // lacks that key. A negative band, or neither table holding the key, leaves the
                // result at 0.
                if ((_band >= 0) && (_vm.TableActive?.TableAggregate?.ContainsKey(aggIndex) == true))
                {
                    // The stored value is divided by 1000, so 1250 becomes 1.25.
                    result = _vm.TableActive.TableAggregate[aggIndex].Values[_band] / 1000;
                }
                else if ((_band >= 0) && (_vm.TableEquipment?.TableAggregate?.ContainsKey(aggIndex) == true))
                {
                    result = _vm.TableEquipment.TableAggregate[aggIndex].Values[_band] / 1000;
                }
            }
            catch (System.Exception ex)
            {
                _log.Log.Error(ex);
            }
            return result;
        }
    }
}
