using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Data
{
    /// <summary>
    /// The data contract serializer does not run the constructor, so deserialized objects do not
    /// get these defaults and missing members are left at 0, false or null.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class ConnectionData
    {
        #region DefaultValues

        /// <summary>
        /// This is 0x17, which is 23, the standard Telnet port.
        /// </summary>
        private const int DefaultPort = 23;
        private const string DefaultEhllFunction = "hllapi";
        private const string DefaultEhllSession = "A";
        private const bool DefaultEhllEnhanced = true;
        private const bool DefaultEhllBasicMode = false;
        private const bool DefaultInProcessMode = false;

        #endregion DefaultValues

        //The terminal provider which is used to create a new terminal application.
        [System.Runtime.Serialization.DataMember]
        public TerminalProviderType ProviderType { get; set; }

        //Indicates whether to connect with Terminal module in Record or Play mode.
        [System.Runtime.Serialization.DataMember]
        public ConnectionMode Mode { get; set; }

        //The type of terminal for a new terminal application.
        [System.Runtime.Serialization.DataMember]
        public TerminalType TerminalType { get; set; }

        //The connection type of terminal application.
        [System.Runtime.Serialization.DataMember]
        public ConnectionType ConnectionType { get; set; }

        // Mainframe Connection related details
        //The profile file to use for connecting with the existing terminal application
        [System.Runtime.Serialization.DataMember]
        public string Profile { get; set; }

        //The host to which the terminal application has to connect.
        [System.Runtime.Serialization.DataMember]
        public string Host { get; set; }

        //The port for a new terminal application.
        [System.Runtime.Serialization.DataMember]
        public int Port { get; set; }

        //Indicates whether the new terminal application has to be shown.
        [System.Runtime.Serialization.DataMember]
        public bool ShowTerminal { get; set; }

        //Indicates whether to attach to the existing terminal application or create a new one.
        [System.Runtime.Serialization.DataMember]
        public bool AttachExisting { get; set; }

        // Enable Unicode for the automation
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        public string InternalEncoding { get; set; }

        // Enable SSL Connection
        [System.Runtime.Serialization.DataMember]
        public bool EnableSSL { get; set; }

        // Network protocol
        [System.Runtime.Serialization.DataMember]
        public TTermCommunicationType ConnectionProtocol { get; set; }

        // SSH Username
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        public string SSHUserName { get; set; }

        // SSH Password
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        public string SSHPassword { get; set; }

        // Indicates whether the terminal is launched in process
        [System.Runtime.Serialization.DataMember]
        public bool InProcessMode { get; set; }

        // Terminal Model
        [System.Runtime.Serialization.DataMember]
        public int TerminalModel { get; set; }

        // EHLL related properties
        // Library for connecting to EHLL
        [System.Runtime.Serialization.DataMember]
        public string EhllDll { get; set; }

        // Function call for connecting to EHLL
        [System.Runtime.Serialization.DataMember]
        public string EhllFunction { get; set; }

        // Session to connect for EHLL
        [System.Runtime.Serialization.DataMember]
        public string EhllSession { get; set; }

        // Encoding to be used for encoding and decoding characters of EHLL
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        public string EhllEncoding { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool EhllEnhanced { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool EhllBasicMode { get; set; }

        // LU Name. Used in context with SNA
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        public string LuName { get; set; }

        /// <summary>
        /// These defaults apply only when an object is created with new.
        /// </summary>
        public ConnectionData()
        {
            ProviderType = TerminalProviderType.UiPathNew;
            Mode = ConnectionMode.Play;
            ShowTerminal = true;
            Port = DefaultPort;
            EhllFunction = DefaultEhllFunction;
            EhllSession = DefaultEhllSession;
            EhllEnhanced = DefaultEhllEnhanced;
            EhllBasicMode = DefaultEhllBasicMode;
            InProcessMode = DefaultInProcessMode;
            AttachExisting = false;
            EnableSSL = false;
        }
    }
}
