/*
 * Maps each reverberation quality index abbreviation to a fixed English description for display.
 * Any other value, null included, shows as empty text, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MiriLia.NsModules.Interfaces;

namespace MiriLia.NsModules.NsIsolation.Converter
{
    /// <summary>The name of a reverberation quality index (ISO 3382-2, annex B) from its abbreviation.</summary>
    public class IndexSiglaToIndexName : IValueConverter
    {
        /// <summary>
        /// The texts are literal strings, so they do not change with the interface language. For
        /// the curvature, T30 = 1.1 s and T20 = 1.0 s give 100 × (1.1 / 1.0 − 1) = 10 %.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
        {
            ReverberationQualityIndexEnum.BT => "Product of bandwidth and reverberation time (B·T)",
            ReverberationQualityIndexEnum.BK => "Decay range above the background noise",
            ReverberationQualityIndexEnum.Co => "Correlation coefficient of the decay line",
            ReverberationQualityIndexEnum.Cu => "Curvature C = 100 (T30/T20 - 1) %",
            ReverberationQualityIndexEnum.SD => "Standard deviation of the reverberation time",
            ReverberationQualityIndexEnum.NL => "Non-linearity parameter ξ",
            _ => string.Empty
        };

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
