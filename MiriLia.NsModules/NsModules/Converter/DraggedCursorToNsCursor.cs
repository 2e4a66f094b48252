/*
 * Telerik drag-and-drop data converter that lets a dragged NsCursor be read either as the cursor
 * itself or as its time position.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using System.Collections;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop.Behaviors;

namespace MiriLia.NsModules.Converter
{
    public class DraggedCursorToNsCursor : DataConverter
    {
        public override object ConvertTo(object data, string format)
        {
            object result = null;
            // GetData collects the dragged NsCursor items and only the first one is used. For the
            // DateTime format its PositionXDT replaces it, and the result is null when no cursor
            // is found.
            IEnumerable source = (IEnumerable)DataObjectHelper.GetData(data, typeof(NsCursor), false);
            if (source != null)
            {
                result = source.OfType<NsCursor>().FirstOrDefault<NsCursor>();
                // The DateTime format gets the cursor's time.
                if (format == typeof(System.DateTime).FullName)
                    result = ((NsCursor)result)?.PositionXDT;
            }
            return result;
        }

        /// <summary>
        /// Lists the two formats ConvertTo can produce, so drop targets can ask for either one.
        /// </summary>
        public override string[] GetConvertToFormats()
        {
            return new string[]
            {
                typeof(NsCursor).FullName,
                typeof(System.DateTime).FullName
            };
        }
    }
}
