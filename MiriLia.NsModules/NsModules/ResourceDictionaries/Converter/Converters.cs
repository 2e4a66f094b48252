using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace MiriLia.NsModules.ResourceDictionaries.Converter
{
    /// <summary>true shows, false collapses.</summary>
    public class BooleanToVisibility : IValueConverter
    {
        /// <summary>
        /// Only a boxed true shows. False, null and values that are not bool all collapse.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Hidden and Collapsed both give false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is Visibility.Visible;
    }

    /// <summary>true collapses, false shows.</summary>
    public class BooleanToVisibilityRev : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Hidden and Collapsed both give true.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is not Visibility.Visible;
    }

    public class ReverseBoolean : IValueConverter
    {
        /// <summary>
        /// Null and values that are not bool give true. Negation undoes itself, so both directions
        /// use the same test.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is not true;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is not true;
    }

    /// <summary>A time in milliseconds shown in seconds.</summary>
    public class MillisecondsToSeconds : IValueConverter
    {
        /// <summary>
        /// For example, 2500 ms gives 2.5 s. Null stays null so an empty binding stays empty, and
        /// strings are parsed with the binding culture.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value == null ? null : System.Convert.ToDouble(value, culture) / 1000.0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value == null ? null : System.Convert.ToDouble(value, culture) * 1000.0;
    }

    /// <summary>The path of a PDF file as the document source of a PDF viewer (its file address), and back.</summary>
    public class PathToPdfDocSource : IValueConverter
    {
        /// <summary>
        /// A missing file or a value that is not a string gives null rather than a Uri. Relative
        /// paths are made absolute because the Uri here must be absolute.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is string path && File.Exists(path) ? new Uri(Path.GetFullPath(path)) : null;

        /// <summary>
        /// LocalPath turns the file Uri back into a plain file-system path.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is Uri uri ? uri.LocalPath : null;
    }
}
