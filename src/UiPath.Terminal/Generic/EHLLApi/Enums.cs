/*
 * Defines the numeric codes used with an EHLLAPI entry point. FunctionCode selects which operation
 * a call performs, and ReturnCode names the status that call reports. HllapiDelegate is the
 * stdcall signature through which a native function pointer is invoked with those codes, a data
 * buffer and a length.
 */
using System.Runtime.InteropServices;

namespace UiPath.Terminal.Generic.EHLLApi
{
    /// <summary>
    /// Members are matched by number against the ushort status that a native call reports, so their
    /// values must stay as they are.
    /// </summary>
    public enum ReturnCode
    {
        Success = 0,
        NotConnected = 1,
        ParameterError = 2,
        Busy = 4,
        Inhibited = 5,
        DataError = 6,
        InvalidPosition = 7,
        ProcedureError = 8,
        SystemError = 9,
        FunctionNotAvailable = 10,
        ResourceNotAvailable = 11,
        SessionStopped = 12,
        CommConnected = 21,
        /// <summary>
        /// CommDisonnected and HostChanged both equal 22. A value of 22 therefore converts back to
        /// only one of these names, and a switch cannot list both as separate cases.
        /// </summary>
        CommDisonnected = 22,
        HostChanged = 22,
        OIAAndHostChanged = 23,
        StringNotFound = 24,
        KeysNotAvailable = 25,
        HostError = 26,
        FileTransferCancelled = 27,
        ZeroLengthField = 28,
        KeysOverflow = 31,
        AppAlreadyConnected = 32,
        MessageSendCancelled = 34,
        MessageReceiveCancelled = 35,
        ConnectionLost = 36,
        InCommuncationDisabled = 37,
        FunctionNotCompleted = 38,
        DDMAlreadyConnected = 39,
        DisconnectPending = 40,
        BufferInUse = 41,
        NoMatchingRequest = 42,
        OtherEhllApiInUse = 43,
        IncorrectPresentationId = 9998,
        IncorrectParam = 9999
    }

    /// <summary>
    /// The enum is backed by uint, but HllapiDelegate takes a ushort function number, so a member
    /// must be cast down before the call. Every value here is at most 127 and fits.
    /// </summary>
    public enum FunctionCode : uint
    {
        ConnectPresentationSpace = 1,
        DisconnectPresentationSpace = 2,
        SendKey = 3,
        Wait = 4,
        CopyPresentationSpace = 5,
        SearchPresentationSpace = 6,
        QueryCursorLocation = 7,
        CopyPresentationSpaceToString = 8,
        SetSessionParameters = 9,
        QuerySessions = 10,
        Reserve = 11,
        Release = 12,
        CopyOIA = 13,
        QueryFieldAttribute = 14,
        CopyStringtoPresentationSpace = 15,
        Pause = 18,
        QuerySystem = 20,
        ResetSystem = 21,
        QuerySessionStatus = 22,
        StartHostNotification = 23,
        QueryHostUpdate = 24,
        StopHostNotification = 25,
        SearchField = 30,
        FindFieldPosition = 31,
        FindFieldLength = 32,
        CopyStringtoField = 33,
        CopyFieldtoString = 34,
        SetCursor = 40,
        StartCloseIntercept = 41,
        QueryCloseIntercept = 42,
        StopCloseIntercept = 43,
        StartKeystrokeIntercept = 50,
        GetKey = 51,
        PostInterceptStatus = 52,
        StopKeystrokeIntercept = 53,
        LockPresentationSpaceAPI = 60,
        LockWindowServicesAPI = 61,
        StartCommunicationNotification = 80,
        QueryCommunicationEvent = 81,
        StopCommunicationNotification = 82,
        SendFile = 90,
        ReceiveFile = 91,
        CancelFileTransfer = 92,
        ConvertPositionorConvertRowCol = 99,
        ConnectWindowServices = 101,
        DisconnectWindowService = 102,
        QueryWindowCoordinates = 103,
        WindowStatus = 104,
        ChangeSwitchListLTName = 105,
        ChangePSWindowName = 106,
        StartPlayingMacro = 110,
        ConnectforStructuredFields = 120,
        DisconnectfromStructuredFields = 121,
        QueryCommunicationsBufferSize = 122,
        AllocateCommunicationsBuffer = 123,
        FreeCommunicationsBuffer = 124,
        GetRequestCompletion = 125,
        ReadStructuredFields = 126,
        WriteStructuredFields = 127
    }

    /// <summary>
    /// The native pointer is marshalled with the stdcall convention. The byte array carries the
    /// call's data, and the outs return the function number, the length and the status, which can
    /// be cast to ReturnCode.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate ushort HllapiDelegate(out ushort functionCode, byte[] data, out ushort length, out ushort returnCode);
}
