/*
 * Picks a style for grid cells in DiffRiceventeFondo rows, colouring a cell by how far its value
 * falls below the thresholds on the active partition's Normativa. The column's binding path gives
 * the frequency key that selects the value, and every other cell gets DefaultCellStyle.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    public class CustomCellStyleSelector : StyleSelector
    {
        public Style RedCellStyle { get; set; }
        public Style OrangeCellStyle { get; set; }
        public Style YellowCellStyle { get; set; }
        public Style DefaultCellStyle { get; set; }
        public Style HiddenCellStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style result = DefaultCellStyle;
            if (item is SpectreValue it)
            {
                if (container is GridViewCell cell && cell.Column is GridViewDataColumn col && col.DataMemberBinding is Binding bDta && it.Type == LevelsPlotEnum.DiffRiceventeFondo)
                {
                    if (col.DataContext is AnalisiNavigationItem partition && partition.MainVM.PartitionAttiva?.Partition.Normativa is { } normativa)
                    {
                        double key = 0;
                        // The path has the form Values[key], so stripping the indexer text leaves
                        // the number: "Values[500]" gives 500. A failed parse leaves key at 0.
                        double.TryParse(bDta.Path.Path.Replace("Values[", "").Replace("]", ""), out key);
                        // Requiring key > 0 rejects columns whose path is not a numeric indexer,
                        // and the lookup must also find that key in this row.
                        if (key > 0 && it.Values.TryGetValue(key, out double value))
                        {
                            Trace.WriteLine($"key: {key} value: {value}");
                            // The checks nest, so the lowest threshold passed wins. With
                            // thresholds 10, 8 and 5, a value of 7 is below 10 (yellow) and below
                            // 8 (orange) but not below 5, so the cell ends orange. A value at or
                            // above SogliaDifferenza1 keeps the default.
                            if (value < normativa.SogliaDifferenza1)
                            {
                                result = YellowCellStyle;
                                if (value < normativa.SogliaDifferenza2)
                                {
                                    result = OrangeCellStyle;
                                    if (value < normativa.SogliaDifferenzaMin)
                                    {
                                        result = RedCellStyle;
                                    }
                                }
                                ;
                            }
                            ;
                        }
                        ;
                    }
                    ;
                }
                ;
            }
            return result;
        }

    }
}
