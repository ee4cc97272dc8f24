/*
 * Declares a late-bound COM interface for driving a text screen session from managed code: sending
 * strings and keys, reading text between two row/column positions, reading and setting the cursor
 * and display size, and opening settings, disconnecting or quitting. No managed code implements
 * these members; each call goes through the runtime to the COM object, which matches it by its
 * DispId value. The _VtblGap placeholders reserve slots between members, so member order, gap
 * counts and DispIds must all stay as declared.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Reflection2
{
    /// <summary>
    /// ComImport with this GUID binds the interface to the COM object's interface, and
    /// TypeIdentifier lets the runtime treat it as equivalent to any other declaration carrying the
    /// same GUID.
    /// </summary>
    [ComImport]
    [Guid("1DD760A0-4B0D-101B-AC7B-04021C007002")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface Reflection2
    {
        /// <summary>
        /// The number after the last underscore is how many slots are reserved; changing 17 here
        /// shifts the position of every member declared after it.
        /// </summary>
        [SpecialName]
        sealed extern void _VtblGap1_17();

        [DispId(1610743825)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        void Disconnect();

        [SpecialName]
        sealed extern void _VtblGap2_12();

        /// <summary>
        /// Returns the text spanning the start and end row/column pair, marshalled from a BSTR into
        /// a string; Options is an optional VARIANT, so C# callers may leave it out and the runtime
        /// passes a missing value.
        /// </summary>
        [DispId(1610743838)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetText([In] int StartRow, [In] int StartColumn, [In] int EndRow, [In] int EndColumn, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Options);

        [SpecialName]
        sealed extern void _VtblGap3_15();

        /// <summary>
        /// Filename crosses as a BSTR, and Type is an optional VARIANT that callers may omit.
        /// </summary>
        [DispId(1610743854)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        void OpenSettings([In, MarshalAs(UnmanagedType.BStr)] string Filename, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type);

        [SpecialName]
        sealed extern void _VtblGap4_5();

        /// <summary>
        /// Takes no arguments and returns nothing, so any outcome shows only through the object's
        /// later state or a COM exception.
        /// </summary>
        [DispId(1610743860)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        void Quit();

        [SpecialName]
        sealed extern void _VtblGap5_21();

        /// <summary>
        /// Sends String as a BSTR; like GetText, the trailing Options VARIANT may be omitted.
        /// </summary>
        [DispId(1610743882)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        void Transmit([In, MarshalAs(UnmanagedType.BStr)] string String, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Options);

        [SpecialName]
        sealed extern void _VtblGap6_1();

        /// <summary>
        /// KeyID is passed as a plain int whose meaning is defined by the COM object, not by this
        /// interface.
        /// </summary>
        [DispId(1610743884)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        void TransmitTerminalKey([In] int KeyID);

        [SpecialName]
        sealed extern void _VtblGap7_60();

        /// <summary>
        /// Getter and setter share one DispId, so the COM object receives a property get or put on
        /// the same id.
        /// </summary>
        [DispId(1610743945)]
        bool Connected
        {
            [DispId(1610743945)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            get;

            [DispId(1610743945)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            set;
        }

        [SpecialName]
        sealed extern void _VtblGap8_22();

        /// <summary>
        /// CursorColumn and CursorRow are both writable, so the cursor can be moved by setting
        /// them.
        /// </summary>
        [DispId(1610743969)]
        int CursorColumn
        {
            [DispId(1610743969)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            get;

            [DispId(1610743969)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            set;
        }

        [DispId(1610743971)]
        int CursorRow
        {
            [DispId(1610743971)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            get;

            [DispId(1610743971)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            set;
        }

        [SpecialName]
        sealed extern void _VtblGap9_20();

        /// <summary>
        /// DisplayColumns and DisplayRows give the screen size in columns and rows, and both can
        /// also be set.
        /// </summary>
        [DispId(1610743993)]
        int DisplayColumns
        {
            [DispId(1610743993)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            get;

            [DispId(1610743993)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            set;
        }

        [SpecialName]
        sealed extern void _VtblGap10_4();

        [DispId(1610743999)]
        int DisplayRows
        {
            [DispId(1610743999)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            get;

            [DispId(1610743999)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            set;
        }

        /// <summary>
        /// Reserves 140 slots, the largest gap, before ScreenTopRow.
        /// </summary>
        [SpecialName]
        sealed extern void _VtblGap11_140();

        [DispId(1610744141)]
        int ScreenTopRow
        {
            [DispId(1610744141)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            get;

            [DispId(1610744141)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            set;
        }

        [SpecialName]
        sealed extern void _VtblGap12_108();

        /// <summary>
        /// Visible is readable and writable through one DispId, like the other properties here.
        /// </summary>
        [DispId(1610744251)]
        bool Visible
        {
            [DispId(1610744251)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            get;

            [DispId(1610744251)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [PreserveSig]
            set;
        }
    }
}
