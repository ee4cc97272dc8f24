using UiPath.Terminal.Properties;
using UiPath.Terminal.Localization;

namespace UiPath.Terminal.Enums
{
    /// <summary>
    /// Modes for <c>IBM 3270</c> terminals
    /// </summary>
    public enum TerminalModes3270
    {
        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3278_2))]
        IBM_3270_3278_2 = 0,

        /// <summary>
        /// Screen size: <c>32 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3278_3))]
        IBM_3270_3278_3 = 1,

        /// <summary>
        /// Screen size: <c>43 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3278_4))]
        IBM_3270_3278_4 = 2,

        /// <summary>
        /// Screen size: <c>27 x 132</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3278_5))]
        IBM_3270_3278_5 = 3,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3279_2))]
        IBM_3270_3279_2 = 4,

        /// <summary>
        /// Screen size: <c>32 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3279_3))]
        IBM_3270_3279_3 = 5,

        /// <summary>
        /// Screen size: <c>43 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3279_4))]
        IBM_3270_3279_4 = 6,

        /// <summary>
        /// Screen size: <c>27 x 132</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3279_5))]
        IBM_3270_3279_5 = 7,
    }

    /// <summary>
    /// Modes for <c>IBM 5250</c> terminals
    /// </summary>
    /// <remarks>
    /// This enumeration contains the supported emulator modes for IBM 5250 terminals.
    /// If a supported emulator mode is not included in this enumeration, please refine the list of supported emulators or <see cref="TerminalType"/>.
    /// </remarks>
    public enum TerminalModes5250
    {
        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3179_2))]
        IBM_5250_3179_2 = 54,

        /// <summary>
        /// Screen size: <c>27 x 132</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3179_220))]
        IBM_5250_3179_220 = 60,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3180_2))]
        IBM_5250_3180_2 = 52,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3196_A1))]
        IBM_5250_3196_A1 = 53,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3477_FG))]
        IBM_5250_3477_FG = 61,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_3477_FC))]
        IBM_5250_3477_FC = 62,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_5251_1))]
        IBM_5250_5251_1 = 55,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_5251_11))]
        IBM_5250_5251_11 = 56,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_5252))]
        IBM_5250_5252 = 57,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_5291_1))]
        IBM_5250_5291_1 = 58,

        /// <summary>
        /// Screen size: <c>27 x 132</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_5292_2))]
        IBM_5250_5292_2 = 59,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_5555_C01))]
        IBM_5250_5555_C01 = 64,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_5555_B01))]
        IBM_5250_5555_B01 = 65,

        /// <summary>
        /// Printer mode, the only 5250 member here documented without a screen size. Values in this
        /// enum are not in declaration order and run from 52 to 65, so code that walks the members
        /// should not rely on their order or on contiguous numbers.
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeIBM_Printer))]
        IBM_5250_Printer = 63
    }

    /// <summary>
    /// Modes for <c>HP</c> terminals
    /// </summary>
    public enum TerminalModesHP
    {
        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeHP_2372A))]
        HP_2372A = 0,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeHP_70092))]
        HP_70092 = 1,

        /// <summary>
        /// Screen size: <c>25 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeHP_70094))]
        HP_70094 = 2,
    }

    /// <summary>
    /// Emulation type names as lowercase string constants, kept apart from TerminalType so they can
    /// be passed as plain text. VT, ANSI, SCOANSI, LINUX, T653X and WYSE all share the VT-like
    /// operating modes in TTermOperatingMode.
    /// </summary>
    public static class TTermEmulationType
    {
        /// <summary>
        /// These strings are compared as written, so changing their spelling or case changes which
        /// emulation a stored value selects.
        /// </summary>
        public const string IBM3270 = "ibm3270";
        public const string IBM5250 = "ibm5250";
        public const string VT = "vt";
        public const string HP = "hp";
        public const string ANSI = "ansi";
        public const string SCOANSI = "scoansi";
        public const string LINUX = "linux";
        public const string T653X = "t653x";
        public const string WYSE = "wyse";
    }

    /// <summary>
    /// Modes for <c>VT like</c> terminals
    /// </summary>
    /// <remarks>
    /// This enumeration contains the supported emulator modes for VT like terminals (VT, ANSI, SCOANSI, LINUX, T653X, WYSE).
    /// If a supported emulator mode is not included in this enumeration, please refine the list of supported emulators or <see cref="TerminalType"/>.
    /// </remarks>
    public enum TTermOperatingMode
    {
        /// <summary>
        /// Terminal type <c>VT52</c>
        /// </summary>
        VT52 = 50,
        /// <summary>
        /// Terminal type <c>VT100</c>
        /// </summary>
        VT100 = 51,
        /// <summary>
        /// Terminal type <c>VT400</c>
        /// </summary>
        VT400 = 52,
    }

    /// <summary>
    /// Modes for <c>VT like</c> terminals
    /// </summary>
    /// <remarks>
    /// This enumeration contains the supported emulator modes for VT like terminals (VT, ANSI, SCOANSI, LINUX, T653X, WYSE).
    /// If a supported emulator mode is not included in this enumeration, please refine the list of supported emulators or <see cref="TerminalType"/>.
    /// </remarks>
    public enum TerminalModesWyse
    {
        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeWyse50_24_80))]
        WYSE_50_24_80 = 0,

        /// <summary>
        /// Screen size: <c>24 x 132</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeWyse50_24_132))]
        WYSE_50_24_132 = 10,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeWyse60_24_80))]
        WYSE_60_24_80 = 1,

        /// <summary>
        /// Screen size: <c>24 x 132</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeWyse60_24_132))]
        WYSE_60_24_132 = 11,

        /// <summary>
        /// Screen size: <c>42 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeWyse60_42_80))]
        WYSE_60_42_80 = 41,

        /// <summary>
        /// Screen size: <c>42 x 132</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeWyse60_42_132))]
        WYSE_60_42_132 = 51,

        /// <summary>
        /// Screen size: <c>43 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeWyse60_43_80))]
        WYSE_60_43_80 = 61,

        /// <summary>
        /// Screen size: <c>43 x 132</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeWyse60_43_132))]
        WYSE_60_43_132 = 71,

        /// <summary>
        /// Screen size: <c>24 x 80</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeWyse350_24_80))]
        WYSE_350_24_80 = 2,

        /// <summary>
        /// Screen size: <c>24 x 132</c>
        /// </summary>
        [LocalizedDescription(nameof(Resources.TerminalModeWyse350_24_132))]
        WYSE_350_24_132 = 12,
    }

    /// <summary>
    /// Terminal types supported by <see cref="TerminalProviderType.Attachmate"/>, <see cref="TerminalProviderType.IBM"/>,
    /// <see cref="TerminalProviderType.Rumba"/>, <see cref="TerminalProviderType.BlueZone"/>, <see cref="TerminalProviderType.Generic"/>
    /// and <see cref="TerminalProviderType.UiPath"/>.
    /// </summary>
    /// <remarks>
    /// This enumeration contains the supported terminal types by various providers. If a type is not included in this enumeration, please refine
    /// the list of supported providers.
    /// </remarks>
    public enum TerminalType
    {
        /// <summary>
        /// Supported by: <c>Attachmate, IBM, Rumba</c>.
        /// </summary>
        [LocalizedDescription(nameof(Resources.TN3270Type))]
        Terminal3270 = 0,
        /// <summary>
        /// Supported by: <c>Attachmate, IBM, Rumba, Generic</c>.
        /// </summary>
        [LocalizedDescription(nameof(Resources.TN5250Type))]
        Terminal5250 = 1,
        /// <summary>
        /// Supported by: <c>Attachmate, IBM, Rumba, BlueZone, UiPath</c>.
        /// </summary>
        [LocalizedDescription(nameof(Resources.VTType))]
        TerminalVT = 2,
        /// <summary>
        /// Supported by: <c>Attachmate, BlueZone, UiPath</c>.
        /// </summary>
        [LocalizedDescription(nameof(Resources.HPSeriesType))]
        TerminalHP = 3,
        /// <summary>
        /// Supported by: <c>Attachmate, IBM, Rumba, BlueZone, UiPath</c>.
        /// </summary>
        [LocalizedDescription(nameof(Resources.ANSIType))]
        TerminalANSI = 4,
        /// <summary>
        /// Supported by: <c>Attachmate, IBM, Rumba, BlueZone, UiPath</c>.
        /// </summary>
        [LocalizedDescription(nameof(Resources.T653XType))]
        TerminalT653X = 5,
        /// <summary>
        /// Supported by: <c>Attachmate, IBM, Rumba, BlueZone, UiPath</c>.
        /// </summary>
        [LocalizedDescription(nameof(Resources.SCOANSIType))]
        TerminalSCOANSI = 6,
        /// <summary>
        /// Supported by: <c>Attachmate, IBM, Rumba, BlueZone, UiPath</c>.
        /// </summary>
        [LocalizedDescription(nameof(Resources.WYSEType))]
        TerminalWYSE = 7,
    }

    /// <summary>
    /// Terminal providers.
    /// </summary>
    public enum TerminalProviderType
    {
        /// <summary>
        /// Each provider carries its implementation name, the connection styles it accepts and a
        /// comma-separated list of profile file extensions. An empty list means no profile
        /// extension is declared for that provider. Attachmate is the only entry whose last flag is
        /// true.
        /// </summary>
        [TerminalInfo("AttachmateReflectionProvider", AllowedConnectionType.ProfileAndHost, "rd5x, rd3x, rdox", true)]
        Attachmate = 0,
        [TerminalInfo("IBMPersonalCommunicationsProvider", AllowedConnectionType.Profile, "ws", false)]
        IBM = 1,
        /// <summary>
        /// Rumba accepts profile connections but lists no extensions, so any check that filters
        /// profiles by extension has nothing to match for it.
        /// </summary>
        [TerminalInfo("MicroFocusRumbaProvider", AllowedConnectionType.Profile, "", false)]
        Rumba = 2,
        [TerminalInfo("RocketBlueZoneProvider", AllowedConnectionType.ProfileAndHost, "zad, zmd, zvt", false)]
        BlueZone = 3,
        /// <summary>
        /// Generic is the only provider limited to the LowLevel connection style; it maps to the
        /// EHLLAPI provider below.
        /// </summary>
        [TerminalInfo("IBM_EHLLAPIProvider", AllowedConnectionType.LowLevel, "", false)]
        Generic = 4,
        /// <summary>
        /// UiPath and UiPathNew accept host connections only and declare no profile extensions.
        /// </summary>
        [TerminalInfo("UiPathInternalProvider", AllowedConnectionType.Host, "", false)]
        UiPath = 5,
        [TerminalInfo("AttachmateExtraProvider", AllowedConnectionType.Profile, "edp", false)]
        AttachmateExtra = 6,
        [TerminalInfo("ReflectionforUNIXProvider", AllowedConnectionType.Profile, "r2w", false)]
        ReflectionUnix = 7,
        [TerminalInfo("ReflectionforIBMProvider", AllowedConnectionType.ProfileAndHost, "rsf", false)]
        ReflectionIBM = 8,
        [TerminalInfo("UiPathNewProvider", AllowedConnectionType.Host, "", false)]
        UiPathNew = 9,
    }

    /// <summary>
    /// Result codes returned by terminal operations.
    /// </summary>
    public enum TerminalResultCode
    {
        /// <summary>
        /// Numbers are grouped by source: 0-21 general, 49-58 per-operation failures, 201-213
        /// BlueZone, 400-408 EHLLAPI, 500-503 IBM, 600-604 internal terminal emulation, 1001-1133
        /// SSH, and 10004-11004 socket errors. The values are sent across the IPC boundary, so
        /// existing numbers must stay fixed.
        /// </summary>
        Success = 0,
        Error = 1,
        AlreadyConnected = 2,
        InvalidConnectionData = 3,
        ErrorCreatingTerminalProxy = 4,
        Timeout = 5,
        PermissionRequired = 6,
        NotConnected = 7,
        ServiceNotConnected = 8,
        InternalTimeout = 9,
        FieldNotFound = 10,
        FieldTooMany = 11,
        InvalidScreenSize = 12,
        ProviderNotInstalled = 13,
        ScreenNotReady = 14,
        InvalidControlKey = 15,
        InvalidCoordinates = 16,
        UnsupportedProvider = 17,
        SessionNotFound = 18,
        NotAvailable = 19,
        KeyboardLocked = 20,
        GetColorError = 21,
        UiPathTeminalHostIOError = 49,
        ErrorMoveCursor = 51,
        ErrorSetField = 52,
        ErrorSendKeys = 53,
        ErrorWaitReady = 54,
        ErrorGetFields = 55,
        ErrorGetScreen = 56,
        ErrorUpdateCursor = 57,
        ErrorNullInputValue = 58,
        BZInvalidParam = 201,
        BZBusy = 202,
        BZLocked = 203,
        BZTruncated = 204,
        BadPosition = 205,
        BZInvalidOperation = 206,
        BZSysError = 207,
        BZNotSupported = 208,
        BZUnavailable = 209,
        BZStopped = 210,
        BZUpdated = 211,
        BZNotFound = 212,
        BZZeroLenField = 213,
        EhllError = 400,
        EhllDllNotFound = 401,
        EhllDllInvalid = 402,
        EhllDllInvalidApi = 403,
        EhllErrAttach = 404,
        EhllErrNotification = 405,
        EhllErrReadScreen = 406,
        EhllQueryCommError = 407,
        EhllQuerySessionError = 408,
        IbmDispatchError = 500,
        IbmNoSessionAvailable = 501,
        IbmErrorStartingSession = 502,
        IbmSessionNotFound = 503,
        TTermEmulationModeError = 600,
        TTermOperatingModeError = 601,
        TTermConvertFromFieldError = 602,
        TTermReadColorAttrsError = 603,
        TTermReadAttributesError = 604,
        /// <summary>
        /// This member breaks the grouping, with 276 placed among the 600 block.
        /// </summary>
        UnrecognizedSSLPacketReceived = 276,
        SshServerHasDisconnected = 1001,
        SshProtocolVersionUnsupported = 1002,
        SshCannotNegotiateAlgorithms = 1003,
        SshGuessedPackets = 1004,
        SshSelectedAlgorithmUnsupported = 1005,
        SshCannotSetKeys = 1006,
        SshUnexpectedAlgorithm = 1010,
        SshCannotCreateExchangeHash = 1011,
        SshCannotMakeKey = 1012,
        SshCannotSignData = 1013,
        SshCannotEncryptPacket = 1014,
        SshCannotDecryptPacket = 1015,
        SshCannotDecompressPacket = 1016,
        SshFailureToOpenChannel = 1020,
        SshInvalidChannelID = 1021,
        SshInvalidChannelData = 1022,
        SshInvalidChannelMessage = 1023,
        SshMessageUnimplemented = 1024,
        SshServerMessageUnsupported = 1027,
        SshServerHostKeyRejected = 1030,
        SshCannotVerifyServerHostKey = 1031,
        SshAuthenticationFailed = 1032,
        SshChannelRequestFailed = 1033,
        SshDiffieHellmanExchangeFailed = 1034,
        SshPasswordAuthenticationFailed = 1036,
        SshReconnectLimitReached = 1037,
        SshEllipticCurveDHExchangeFailed = 1038,
        SshRequestFailure = 1098,
        SshWouldBlockError = 1130,
        SshWouldBlockKeyReExchange = 1133,
        /// <summary>
        /// UnknownError sits at 9999, below the socket range, so a range check such as &gt;= 10000
        /// for socket errors still excludes it.
        /// </summary>
        UnknownError = 9999,
        SshInterruptedSystemCall = 10004,
        SshBadFileNumber = 10009,
        SshAccessDenied = 10013,
        SshBadAddress = 10014,
        SshInvalidArgument = 10022,
        SshTooManyOpenFiles = 10024,
        SshOperationWouldBlock = 10035,
        SshOperationNowInProgress = 10036,
        SshOperationAlreadyInProgress = 10037,
        SshSocketOperationOnNonSocket = 10038,
        SshDestinationAddressRequired = 10039,
        SshMessageTooLong = 10040,
        SshProtocolWrongTypeForSocket = 10041,
        SshBadProtocolOption = 10042,
        SshProtocolNotSupported = 10043,
        SshSocketTypeNotSupported = 10044,
        SshOperationNotSupportedOnSocket = 10045,
        SshProtocolFamilyNotSupported = 10046,
        SshAddressFamilyNotSupported = 10047,
        SshAddressAlreadyInUse = 10048,
        SshCantAssignRequestedAddress = 10049,
        SshNetworkIsDown = 10050,
        SshNetworkIsUnreachable = 10051,
        SshNetDroppedConnectionOrReset = 10052,
        SshSoftwareCausedConnectionAbort = 10053,
        SshConnectionResetByPeer = 10054,
        SshNoBufferSpaceAvailable = 10055,
        SshSocketIsAlreadyConnected = 10056,
        SshSocketIsNotConnected = 10057,
        SshCantSendAfterSocketShutdown = 10058,
        SshTooManyReferences = 10059,
        SshConnectionTimedOut = 10060,
        SshConnectionRefused = 10061,
        SshTooManyLevelsOfSymbolicLinks = 10062,
        SshFileNameTooLong = 10063,
        SshHostIsDown = 10064,
        SshNoRouteToHost = 10065,
        SshDirectoryNotEmpty = 10066,
        SshTooManyProcesses = 10067,
        SshTooManyUsers = 10068,
        SshDiscQuotaExceeded = 10069,
        SshStaleNfsFileHandle = 10070,
        SshTooManyLevelsOfRemoteInPath = 10071,
        SshNetworkSubsystemIsUnavailable = 10091,
        SshWinsockDllVersionOutOfRange = 10092,
        SshWinsockNotLoadedYet = 10093,
        SshHostNotFound = 11001,
        SshNonAuthoritativeHostNotFound = 11002,
        SshNonRecoverableErrors = 11003,
        SshValidNameNoDataRecord = 11004,
    }

    /// <summary>
    /// Wait modes for terminal operations.
    /// </summary>
    public enum WaitMode
    {
        /// <summary>
        /// NONE asks for no waiting; READY and COMPLETE are increasingly strict conditions the
        /// provider waits on before returning.
        /// </summary>
        NONE = 0,
        READY = 1,
        COMPLETE = 2,
    }
}
