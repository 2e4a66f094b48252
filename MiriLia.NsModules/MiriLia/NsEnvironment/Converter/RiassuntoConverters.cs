using System.Globalization;
using System.Windows.Data;

namespace MiriLia.NsEnvironment.Converter
{
    /// <summary>A duration as hours:minutes:seconds, the hours going past 24 (1 day 3 h 4 min: "27:04:00").</summary>
    [ValueConversion(typeof(TimeSpan), typeof(string))]
    public class TimeSpanToStringOver24 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is TimeSpan t ? $"{(int)t.TotalHours:00}:{t.Minutes:00}:{t.Seconds:00}" : value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            TimeSpan.TryParse(value as string, culture, out var t) ? t : value;
    }

    /// <summary>From the percentiles of a source (level N → LN), the one whose N is the parameter (0 when not computed).</summary>
    public class PercentiliLevelToSingoloPercentile : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is IDictionary<int, double> percentili ? (percentili.TryGetValue(System.Convert.ToInt32(parameter), out var livello) ? livello : 0d) : 0d;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
