/*
 * Declares an embedded COM interface that starts a connection from a configuration string, stops a
 * given connection object, and exposes the connection list as an IDispatch object.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System;

namespace AutConnMgrTypeLibrary
{
    [ComImport]
    [TypeIdentifier]
    [Guid("4E084A81-8FE7-11D0-9125-0004AC3617E1")]
    public interface IAutConnMgr
    {
        [DispId(1610743808)]
        object autECLConnList { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743808)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(1610743809)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StartConnection([MarshalAs(UnmanagedType.BStr)][In] string ConfigParms);

        /// <summary>
        /// Both arguments marshal as VARIANTs, and StopParms is optional, so a caller may pass only
        /// the connection to stop.
        /// </summary>
        [DispId(1610743810)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StopConnection([MarshalAs(UnmanagedType.Struct)][In] object Connection, [Optional][MarshalAs(UnmanagedType.Struct)][In] object StopParms);
    }
}
