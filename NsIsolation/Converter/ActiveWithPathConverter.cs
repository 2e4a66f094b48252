/*
 * Multi-value converter that tells a check box whether a source position is active. It looks up
 * the position's Id in a dictionary of boolean flags and converts the check state back into a
 * one-entry dictionary.
 */
namespace MiriLia.NsModules.NsIsolation.Converter
{
#nullable disable
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Data;

    public class ActiveWithPathConverter : IMultiValueConverter
    {
        // https://stackoverflow.com/questions/7289624/checkbox-binding-to-list-of-items-via-converter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Defaults to true. The box stays checked when there are not exactly two values, when
            // the first value is not a Dictionary<string,bool>, when the second is not a
            // SourcePosition, or when the Id is not a key.
            bool active = true;
            if (values.Length == 2)
            {
                Dictionary<string, bool> dict = values[0] as Dictionary<string, bool>;
                if (dict != null)
                {
                    SourcePosition value = values[1] as SourcePosition;
                    if (value != null && dict.ContainsKey(value.Id))
                    {
                        active = dict[value.Id];
                    }
                }
            }
            return active;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Going back, the bool is packed under key "0" together with a SourcePosition whose Id
            // is also "0". A value that is not a bool becomes true.
            SourcePosition source = new SourcePosition() { Id = "0" };
            bool active = (value as bool?) ?? true;

            return new object[] {
              new Dictionary<string,bool>() {{"0",active}}, source
            };
        }
    }
}
