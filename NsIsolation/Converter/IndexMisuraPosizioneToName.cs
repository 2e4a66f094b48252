/*
 * Turns a measurement position index into its localized name by loading a string resource. The
 * conversion is one-way.
 */
namespace MiriLia.NsModules.NsIsolation.Converter
{
    using MiriLia.NsModules.ResourceDictionaries;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(int), typeof(string))]
    public class IndexMisuraPosizioneToName : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;
            if (value is int)
            {
                int indexMisuraImpiantoType = (int)value;
                // The keys follow the order 0 Sorgente, 1 Ricevente, 2 Fondo, 3 Riverbero. Any
                // other int, or input that is not an int, gives an empty string, so an unknown
                // index shows a blank label.
                result = indexMisuraImpiantoType switch
                {
                    0 => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("MisuraPosizioneNameSorgente"),
                    1 => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("MisuraPosizioneNameRicevente"),
                    2 => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("MisuraPosizioneNameFondo"),
                    3 => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("MisuraPosizioneNameRiverbero"),
                    _ => string.Empty
                };
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
