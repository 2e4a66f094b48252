/*
 * Multi-value converter that yields true when its two bound SettoriDecadimento values are equal.
 */
namespace MiriLia.NsModules.NsIsolation.Converter
{
    using MiriLia.NsModules.Db;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(SettoriDecadimento), typeof(bool))]
    public class DinamicaToChecked : IMultiValueConverter
    {        
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {            
            // The result stays false unless exactly two values arrive and both are
            // SettoriDecadimento values.
            bool result = false;
            if (values.Length == 2)
            {
                SettoriDecadimento v1, v2;
                if (values[0] is SettoriDecadimento)
                {
                   v1 = (SettoriDecadimento)values[0];
                    if (values[1] is SettoriDecadimento)
                    {
                        v2 = (SettoriDecadimento)values[1];
                        result = v1 == v2;
                    }
                }                
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Returns one null entry per target type and takes no account of the check state.
            return new object[targetTypes.Length];
        }
    }
}
