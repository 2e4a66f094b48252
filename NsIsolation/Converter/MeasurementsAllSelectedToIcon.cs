/*
 * Chooses the select-all or deselect-all icon for a toggle, depending on whether all items are
 * already selected.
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
    public class MeasurementsAllSelectedToIcon : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The SelectAll image is used for false or for input that is not a bool, and
            // DeSelectAll only when the value is true. The conversion is one-way, and ConvertBack
            // throws.
            ImageSource result = new BitmapImage(MiriLia.NsModules.ResourceDictionaries.Utility.GetImageUri("SelectAll.png"));
            if (value is bool allItemsSelected && allItemsSelected)
            {
                result = new BitmapImage(MiriLia.NsModules.ResourceDictionaries.Utility.GetImageUri("DeSelectAll.png"));
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
