/*
 * Builds the text shown for a chart point from localized format strings. A sampled point shows its
 * time edges and its value range; any other point shows X, or X2 when it is set, together with Y.
 * A marker point also gets its source name appended after two tabs.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using System;
using System.Windows.Data;

namespace MiriLia.NsModules.Converter
{
    [ValueConversion(typeof(VisualizedPoint), typeof(string))]
    public class VisualizedPointToText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            string ret = string.Empty;
            if (value is VisualizedPoint p)
            {
                // A non-empty SampledEdge.Id marks a sampled point. The four arguments fill
                // placeholders 0 to 3 of the resource string in this order.
                if (!string.IsNullOrEmpty(p.SampledEdge.Id))
                {
                    ret = string.Format(
                        Utility.LoadString("VisualizedPointFormatSampled"),
                        p.SampledEdge.Start,
                        p.SampledEdge.End,
                        p.SampledValues.Start,
                        p.SampledValues.End);
                }
                else
                {
                    // X2 is boxed to object so both branches of the conditional share one type.
                    // When X2 has a value it is shown in place of the DateTime X.
                    ret = string.Format(
                        Utility.LoadString("VisualizedPointFormat"),
                        (p.X2.HasValue? (object)p.X2:p.X), p.Y);
                }
                if (p.IsMarker)
                { 
                    ret += "\t\t" + Utility.LoadString("VisualizedPointMarker") + p.Marker.Name;
                }
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
