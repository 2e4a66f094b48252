/*
 * Maps a DecayType to a bool that is true only for Integrale, and maps the bool back to Integrale
 * or Sorgente.
 */
namespace MiriLia.NsModules.NsIsolation.Converter
{
    using MiriLia.NsModules.Db;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(DecayType), typeof(bool))]
    class DecayTypetoEnableSchroeder : IValueConverter
    {        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            if (value is DecayType)
            {
                DecayType decayType = (DecayType)value;
                result = decayType == DecayType.Integrale;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a bool converts back to Sorgente. A round trip therefore keeps
            // only Integrale versus Sorgente, and other decay types turn into Sorgente.
            DecayType decayType = DecayType.Sorgente;
            if (value is bool)
            {
                var isNecessary = (bool)value;
                decayType = isNecessary ? DecayType.Integrale : DecayType.Sorgente;
            }

            return decayType;
        }   
    }
}
