// Stands in for Telerik UI for WPF: the drag data converter base and the data-object helper.
using System;
using System.Collections;
using System.Linq;
using System.Windows;

namespace Telerik.Windows.DragDrop.Behaviors
{
    /// <summary>Turns dragged data into the formats GetConvertToFormats names.</summary>
    public abstract class DataConverter
    {
        public abstract string[] GetConvertToFormats();

        public abstract object ConvertTo(object data, string format);
    }

    public static class DataObjectHelper
    {
        /// <summary>
        /// The data of the given type carried by data: from a data object by the type's name, the data
        /// itself when it is of that type, or the items of that type when it is a sequence.
        /// </summary>
        public static object GetData(object data, Type format, bool autoConvert)
        {
            if (data is IDataObject dataObject)
                return dataObject.GetDataPresent(format.FullName, autoConvert) ? dataObject.GetData(format.FullName, autoConvert) : null;
            if (format.IsInstanceOfType(data))
                return data;
            if (data is IEnumerable items)
            {
                var matching = items.Cast<object>().Where(format.IsInstanceOfType).ToList();
                return matching.Count > 0 ? matching : null;
            }
            return null;
        }
    }
}
