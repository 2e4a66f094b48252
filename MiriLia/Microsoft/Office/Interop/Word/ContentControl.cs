/*
 * Exposes a Word content control to .NET as a COM interface that gives its document range, its
 * control type and its tag string. Each accessor is bound by the dispatch ID on it, so those
 * numbers must match Word's own.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word {
    [ComImport]
    [TypeIdentifier]
    [Guid("EE95AFE3-3026-4172-B078-0E79DAB5CC3D")]
    public interface ContentControl {
        [DispId(1)]
        Range Range {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(5)]
        WdContentControlType Type {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            [param: In]
            set;
        }

        /// <summary>
        /// Tag crosses COM as a BSTR in both directions, for both reading and writing.
        /// </summary>
        [DispId(27)]
        string Tag {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(27)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(27)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
