/*
 * Turns a measurement type index into its localized name by loading a string resource. The
 * conversion is one-way.
 */
namespace MiriLia.NsModules.NsIsolation.Converter
{
    using MiriLia.NsModules.ResourceDictionaries;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(int), typeof(string))]
    public class IndexMisuraImpiantoToName : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;
            if (value is int)
            {
                int indexMisuraImpiantoType = (int)value;
                // Indices 0 to 3 each map to a resource key. Index 2 uses
                // MisuraPosizioneNameRiverbero and index 3 uses MisuraPosizioneNameFondo, the same
                // keys that IndexMisuraPosizioneToName uses for 3 and 2. Any other int, or input
                // that is not an int, gives an empty string.
                result = indexMisuraImpiantoType switch
                {
                    0 => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("MisuraImpiantoNameWB"),
                    2 => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("MisuraPosizioneNameRiverbero"),
                    1 => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("MisuraImpiantoNameSpectre"),
                    3 => MiriLia.NsModules.ResourceDictionaries.Utility.LoadString("MisuraPosizioneNameFondo"),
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
