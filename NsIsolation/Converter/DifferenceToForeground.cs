/*
 * Colours a numeric difference black, orange or red, using two thresholds passed as a double[]
 * converter parameter.
 */
namespace MiriLia.NsModules.NsIsolation.Converter
{
    using System;
    using System.Windows.Media;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(double), typeof(System.Windows.Media.Brush))]
    class DifferenceToForeground : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double[] rif = parameter as double[];
            // Without a parameter array of at least two elements, the text stays black.
            if (rif == null || rif.Length < 2)
            {
                return Brushes.Black;
            }

            double min = rif[0];
            double max = rif[1];

            if (value is double)
            {
                var val = (double)value;

                // The colour is orange when val lies from rif[1] up to rif[0] inclusive, red below
                // rif[1], and black otherwise. For example, with {-3, -5} as the parameter, -4 is
                // orange, -6 is red and 0 is black.
                if (max <= val && val <= min)
                {
                    return Brushes.Orange;
                }
                if (val < max)
                {
                    return Brushes.Red;
                }
            }

            return Brushes.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
