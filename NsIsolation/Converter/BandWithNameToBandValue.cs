/*
 * Wraps a double band value into a BandWithName for display and unwraps it back to the double,
 * with 0 as the fallback in both directions.
 */
namespace MiriLia.NsModules.NsIsolation.Converter
{
    using MiriLia.NsModules.NsIsolation.ViewModel;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(BandWithName), typeof(double))]
    public class BandWithNameToBandValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any input that is not a double gives a wrapper built from 0, never null.
            BandWithName doubleWithName = new BandWithName(0);
            if (value is double)
            {
                var v1 = (double)value;
                doubleWithName = new BandWithName(v1);
            }
            return doubleWithName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a BandWithName converts back to 0, which matches the default in
            // Convert.
            double result = 0;
            if (value is BandWithName)
            {
                var maxWithName = value as BandWithName;
                if (maxWithName != null)
                {
                    result = maxWithName.Band;
                }
            }

            return result;
        }
    }
}
