/*
 * Picks the icon image for a DecayType. Each bitmap is loaded by file name through the shared
 * resource image lookup, and conversion back is not meaningful.
 */
namespace MiriLia.NsModules.NsIsolation.Converter
{
    using MiriLia.NsModules.Db;
    using MiriLia.NsModules.ResourceDictionaries;
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    [ValueConversion(typeof(DecayType), typeof(ImageSource))]
    public class DecayTypeToIcon : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This default icon is used for input that is not a DecayType and for enum values not
            // listed in the switch. A new BitmapImage is created on every call.
            ImageSource result = new BitmapImage(MiriLia.NsModules.ResourceDictionaries.Utility.GetImageUri("Stato non modificato_24x24.png"));
            if (value is DecayType decayType)
            {
                switch (decayType)
                {
                    // NonSpecificata falls through to the GlobaleP case, so both decay types show
                    // the same image.
                    case DecayType.NonSpecificata:
                    case DecayType.GlobaleP:
                        result = new BitmapImage(MiriLia.NsModules.ResourceDictionaries.Utility.GetImageUri("Globale_ponderato__U_24x24.png"));
                        break;
                    case DecayType.Sorgente:
                        result = new BitmapImage(MiriLia.NsModules.ResourceDictionaries.Utility.GetImageUri("Sorgente interrotta.png"));
                        break;
                    case DecayType.Integrale:
                        result = new BitmapImage(MiriLia.NsModules.ResourceDictionaries.Utility.GetImageUri("Sorgente impulsiva2.png"));
                        break;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Ignores the value and always returns NonSpecificata.
            return DecayType.NonSpecificata;
        }
    }
}
