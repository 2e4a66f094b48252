using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation.Converter
{
    /// <summary>What the building tree shows under a room: its partitions, then its equipment.</summary>
    public class ElementiStanza : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Room room ? room.Partitions.Cast<object>().Concat(room.Impianti).ToList() : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
