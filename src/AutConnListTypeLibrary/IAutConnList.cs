/*
 * Declares an embedded COM interface for a connection collection that can be enumerated, refreshed
 * and searched by name, with each lookup returning a late-bound IDispatch object.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System;

namespace AutConnListTypeLibrary
{
    [ComImport]
    [TypeIdentifier]
    [DefaultMember("ConnInfo")]
    [Guid("3CB39CC1-6F18-11D0-910D-0004AC3617E1")]
    public interface IAutConnList : IEnumerable
    {
        /// <summary>
        /// Placeholder for three vtable slots, so Refresh and later members keep the slot positions
        /// the COM object expects.
        /// </summary>
        [SpecialName]
        void _VtblGap1_3();

        [DispId(1610743811)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Refresh();

        [SpecialName]
        void _VtblGap2_1();

        [DispId(1610743813)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object FindConnectionByName([MarshalAs(UnmanagedType.BStr)][In] string SessName);
    }
}
