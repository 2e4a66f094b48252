/*
 * Links a band index to a column's selected flag: the value 2 with parameter "2" converts to true,
 * and anything else to false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MiriLia.NsIsolation.Converter
{
    [ValueConversion(typeof(int), typeof(bool))]
    internal class BandIndexToColumnSelected : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int v && parameter is string s && int.TryParse(s, out int p))
                return v == p;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only true writes back the parsed index; false or an unparsable parameter returns
            // Binding.DoNothing, so the source stays unchanged.
            if (value is bool b && b && parameter is string s && int.TryParse(s, out int p))
                return p;

            return Binding.DoNothing;
        }
    }
}
