using System;
using System.Globalization;
using System.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.Converter
{
    /// <summary>A number as text, in the format the parameter gives (one decimal when none).</summary>
    public class DoubleToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is double d && !double.IsNaN(d) ? d.ToString(parameter as string ?? "0.0", culture) : string.Empty;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            double.TryParse(value as string, NumberStyles.Float, culture, out var d) ? d : double.NaN;
    }
}
