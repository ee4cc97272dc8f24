/*
 * Declares an embedded COM interface whose one callable member waits for input readiness.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System;

namespace AutOIATypeLibrary
{
    [ComImport]
    [TypeIdentifier]
    [Guid("7CCCE800-84F0-11D0-911C-0004AC3617E1")]
    public interface IAutOIA
    {
        /// <summary>
        /// Reserves 25 vtable slots so WaitForInputReady keeps its expected position.
        /// </summary>
        [SpecialName]
        void _VtblGap1_25();

        [DispId(1610743833)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool WaitForInputReady([Optional][MarshalAs(UnmanagedType.Struct)][In] object timeout);
    }
}
