/*
 * Declares embedded COM interfaces for a terminal presentation space: IAutPS reads its size and
 * cursor, moves the cursor, sends keys, reads or writes text, and hands out a field list. That
 * list arrives as a plain IDispatch object, and its indexer yields further IDispatch objects that
 * describe single fields through IAutFieldInfo. Events are switched on and off through paired
 * Register and Unregister methods, and the closing delegates give the handler signatures.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System;

namespace AutPSTypeLibrary
{
    /// <summary>
    /// Describes one field by its start and end row and column, length, attribute flags and text;
    /// every member only reads.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("22982BA1-8C27-11D0-9124-0004AC3617E1")]
    public interface IAutFieldInfo
    {
        [DispId(1610743808)]
        int StartRow { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743808)] get; }

        [DispId(1610743809)]
        int StartCol { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743809)] get; }

        [DispId(1610743810)]
        int EndRow { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743810)] get; }

        [DispId(1610743811)]
        int EndCol { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743811)] get; }

        [DispId(1610743812)]
        int Length { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743812)] get; }

        [DispId(1610743813)]
        bool Modified { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743813)] get; }

        [DispId(1610743814)]
        bool Protected { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743814)] get; }

        /// <summary>
        /// Placeholder for two vtable slots; the DispIds show the same gap, jumping from 1610743814
        /// on Protected to 1610743817 on PenDetectable.
        /// </summary>
        [SpecialName]
        void _VtblGap1_2();

        [DispId(1610743817)]
        bool PenDetectable { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743817)] get; }

        [DispId(1610743818)]
        bool Display { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743818)] get; }

        [DispId(1610743819)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetText();
    }

    /// <summary>
    /// Field collection that can also be walked through IEnumerable besides its Count and indexer.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("22982BA0-8C27-11D0-9124-0004AC3617E1")]
    public interface IAutFieldList : IEnumerable
    {
        [DispId(1610743808)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743808)] get; }

        /// <summary>
        /// DispId 0 makes this the default member for late-bound callers; Index travels as a
        /// VARIANT, and each element comes back as a plain object from IDispatch, so typed access
        /// needs a cast.
        /// </summary>
        [DispId(0)]
        [IndexerName("FieldInfo")]
        object this[[MarshalAs(UnmanagedType.Struct)][In] object Index] { [DispId(0)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [SpecialName]
        void _VtblGap1_1();

        [DispId(1610743811)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Refresh();
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("891FC4A1-7DD8-11D0-9112-0004AC3617E1")]
    public interface IAutPS
    {
        /// <summary>
        /// Returned as a plain IDispatch object rather than IAutFieldList, so callers convert it
        /// before using Count or the indexer.
        /// </summary>
        [DispId(1610743808)]
        object autECLFieldList { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743808)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(1610743809)]
        int NumRows { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743809)] get; }

        [DispId(1610743810)]
        int NumCols { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743810)] get; }

        [DispId(1610743811)]
        int CursorPosRow { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743811)] get; }

        [DispId(1610743812)]
        int CursorPosCol { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743812)] get; }

        /// <summary>
        /// Two reserved vtable slots, matching the DispId jump from 1610743812 to 1610743815.
        /// </summary>
        [SpecialName]
        void _VtblGap1_2();

        [DispId(1610743815)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetCursorPos([In] int Row, [In] int Col);

        /// <summary>
        /// Row and Col are optional VARIANTs, so the text may be sent alone or with a position.
        /// </summary>
        [DispId(1610743816)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SendKeys([MarshalAs(UnmanagedType.BStr)][In] string Text, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Row, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Col);

        [SpecialName]
        void _VtblGap2_1();

        /// <summary>
        /// All three arguments are optional VARIANTs, so GetText may be called with none, a
        /// position, or a position and a length.
        /// </summary>
        [DispId(1610743818)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetText([Optional][MarshalAs(UnmanagedType.Struct)][In] object Row, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Col, [Optional][MarshalAs(UnmanagedType.Struct)][In] object GetLen);

        [SpecialName]
        void _VtblGap3_1();

        [DispId(1610743820)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetText([MarshalAs(UnmanagedType.BStr)][In] string Text, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Row, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Col);

        /// <summary>
        /// Thirteen reserved slots: SetText holds 1610743820 and RegisterPSEvent 1610743834, so ids
        /// 1610743821 through 1610743833 fall in this gap.
        /// </summary>
        [SpecialName]
        void _VtblGap4_13();

        /// <summary>
        /// Unlike the other optional arguments, bInitialEvent is a typed bool rather than a
        /// VARIANT.
        /// </summary>
        [DispId(1610743834)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RegisterPSEvent([Optional][In] bool bInitialEvent);

        [DispId(1610743835)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void UnregisterPSEvent();

        [DispId(1610743836)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RegisterKeyEvent();

        [DispId(1610743837)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void UnregisterKeyEvent();

        [DispId(1610743838)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RegisterCommEvent();

        [DispId(1610743839)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void UnregisterCommEvent();
    }

    /// <summary>
    /// Handler delegates linked by TypeIdentifier to the event interface's scope and names; the
    /// comm, key and PS groups each have an error and a stop handler.
    /// </summary>
    [TypeIdentifier("891fc4a0-7dd8-11d0-9112-0004ac3617e1", "AutPSTypeLibrary.IPSEvent_NotifyCommErrorEventHandler")]
    public delegate void IPSEvent_NotifyCommErrorEventHandler();

    [TypeIdentifier("891fc4a0-7dd8-11d0-9112-0004ac3617e1", "AutPSTypeLibrary.IPSEvent_NotifyCommEventEventHandler")]
    public delegate void IPSEvent_NotifyCommEventEventHandler([In] bool Connected);

    /// <summary>
    /// The comm, key and PS stop delegates all take Reason by reference.
    /// </summary>
    [TypeIdentifier("891fc4a0-7dd8-11d0-9112-0004ac3617e1", "AutPSTypeLibrary.IPSEvent_NotifyCommStopEventHandler")]
    public delegate void IPSEvent_NotifyCommStopEventHandler([In] ref int Reason);

    [TypeIdentifier("891fc4a0-7dd8-11d0-9112-0004ac3617e1", "AutPSTypeLibrary.IPSEvent_NotifyKeyErrorEventHandler")]
    public delegate void IPSEvent_NotifyKeyErrorEventHandler();

    [TypeIdentifier("891fc4a0-7dd8-11d0-9112-0004ac3617e1", "AutPSTypeLibrary.IPSEvent_NotifyKeyStopEventHandler")]
    public delegate void IPSEvent_NotifyKeyStopEventHandler([In] ref int Reason);

    [TypeIdentifier("891fc4a0-7dd8-11d0-9112-0004ac3617e1", "AutPSTypeLibrary.IPSEvent_NotifyPSErrorEventHandler")]
    public delegate void IPSEvent_NotifyPSErrorEventHandler();

    [TypeIdentifier("891fc4a0-7dd8-11d0-9112-0004ac3617e1", "AutPSTypeLibrary.IPSEvent_NotifyPSEventEventHandler")]
    public delegate void IPSEvent_NotifyPSEventEventHandler();

    [TypeIdentifier("891fc4a0-7dd8-11d0-9112-0004ac3617e1", "AutPSTypeLibrary.IPSEvent_NotifyPSStopEventHandler")]
    public delegate void IPSEvent_NotifyPSStopEventHandler([In] ref int Reason);
}
