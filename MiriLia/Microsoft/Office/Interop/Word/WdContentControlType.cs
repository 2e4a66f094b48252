/*
 * Lists the kinds of Word content control and carries the type library identity that marks it as
 * Word's enumeration.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word {
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdContentControlType")]
    [Guid("D837E0A6-EB0E-3F7F-B8BE-9C0F05401CCD")]
    public enum WdContentControlType {
        /// <summary>
        /// Members take values from 0 upward in this order, and those integers are what cross COM,
        /// so reordering them changes which kind each name means.
        /// </summary>
        wdContentControlRichText,
        wdContentControlText,
        wdContentControlPicture,
        wdContentControlComboBox,
        wdContentControlDropdownList,
        wdContentControlBuildingBlockGallery,
        wdContentControlDate,
        wdContentControlGroup,
        wdContentControlCheckBox,
        wdContentControlRepeatingSection,
    }
}
