/*
 * Turns a WPF bitmap into a Telerik RadBitmap by encoding it as PNG in memory and reading it back.
 * Conversion is one-way.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Telerik.Windows.Media.Imaging;

namespace MiriLia.NsModules.NsIsolation.Converter
{
    /// <summary>A plan (room or partition highlighted on its floor) as the image of the image editor.</summary>
    public class BitmapToRadBitmap : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other value, null included, gives no image.
            if (value is not BitmapSource bitmap)
                return null;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var stream = new MemoryStream();
            encoder.Save(stream);
            // Rewinds the stream so that RadBitmap reads the PNG from its first byte and not from
            // the end of what was written.
            stream.Position = 0;
            return new RadBitmap(stream);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
