/*
 * Checks an item when the bound SettoriDecadimento equals the Dinamica of the DinamicaSpectreValue
 * passed as the converter parameter.
 */
namespace MiriLia.NsModules.NsIsolation.Converter
{
    using MiriLia.NsModules.Db;
    using MiriLia.NsModules.NsIsolation.Model;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(SettoriDecadimento), typeof(bool))]
    class DinamicaConfermataToChecked : IValueConverter
    {        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The item stays unchecked when the value is not a SettoriDecadimento or the parameter
            // is not a DinamicaSpectreValue.
            bool result = false;
            if (value is SettoriDecadimento)
            {
                var val = (SettoriDecadimento)value;
                var dsv = parameter as DinamicaSpectreValue;
                if (dsv != null)
                {
                    result = val == dsv.Dinamica;
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any bool, true or false, converts back to the parameter's Dinamica. Without a bool
            // or such a parameter, the result is the bool false rather than a SettoriDecadimento.
            if (value is bool)
            {
                var val = (bool)value;
                var dsv = parameter as DinamicaSpectreValue;
                if (dsv != null)
                {
                    return dsv.Dinamica;
                }
            }

            return false;
        }
    }
}
