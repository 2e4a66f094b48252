/*
 * Shows a confirmation icon when the bound bool is true, and no image otherwise.
 */
namespace MiriLia.NsModules.NsIsolation.Converter
{
    using MiriLia.NsModules.ResourceDictionaries;
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    [ValueConversion(typeof(bool), typeof(ImageSource))]
    public class DinamicaSelectedToImage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns null for false or for input that is not a bool, which leaves the image
            // empty. Each true value creates a fresh bitmap.
            BitmapImage result = null;
            if (value is bool && (bool)value)
            {
                result = new BitmapImage(MiriLia.NsModules.ResourceDictionaries.Utility.GetImageUri("ConfermaGenerica_24x24.png"));
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {            
            // Ignores its input and returns 0.
            return 0;
        }
    }
}
