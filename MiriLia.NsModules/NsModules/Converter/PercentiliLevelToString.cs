/*
 * Converts a SortedDictionary of integer keys and levels into one display string, listing pairs in
 * ascending key order. Any other value is returned unchanged, and converting back is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace MiriLia.NsModules.Converter
{
	[ValueConversion(typeof(SortedDictionary<int, double>), typeof(string))]
	public class PercentiliLevelToString : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			object result = value;
			if(value is SortedDictionary<int, double> dict)
			{
				StringBuilder sb = new StringBuilder();
				foreach(var kv in dict)
				{
					if(sb.Length > 0)
						sb.Append(", ");
					// For example, {10: 65.27, 90: 48} becomes "L10=65.3, L90=48.0". No format
					// provider is passed, so the current culture decides the decimal separator,
					// not the culture argument.
					sb.AppendFormat("L{0}={1:N1}", kv.Key, kv.Value);
				}
				result = sb.ToString();
			}
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
