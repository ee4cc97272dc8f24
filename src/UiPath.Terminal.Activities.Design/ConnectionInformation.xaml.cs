/*
 * Runs a WPF dialog that edits one terminal connection and returns it as a serialized connection
 * string. The constructor deserializes an optional incoming string into ConnectionData and falls
 * back to the UiPathNew provider when that fails or the provider is not in SupportedProviders. It
 * then sets the mode values, builds the encoding list, and only after that calls
 * InitializeComponent. Most bound properties are derived from ConnectionData or from the
 * TerminalInfoAttribute on the current provider's enum member, so each selection handler changes
 * ConnectionData and then raises PropertyChanged for every derived property that may have moved.
 * OK_Click checks the fields required by the selected connection type, drops default or empty
 * values, serializes the result and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Microsoft.Win32;
using UiPath.Terminal.Activities.Design.Properties;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Helpers;

namespace UiPath.Terminal.Activities.Design
{
    /// <summary>
    /// Interaction logic for ConnectionInformation.xaml
    /// </summary>
    public partial class ConnectionInformation : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Returned as strings by the IsTerminalMode...Visible properties, not as Visibility
        /// values.
        /// </summary>
        private const string HIDDEN = "Hidden";
        private const string VISIBLE = "Visible";
        /// <summary>
        /// Added to SupportedEncodings when the runtime's encoding list does not already contain
        /// it.
        /// </summary>
        private const string CP862 = "cp862";

        /// <summary>
        /// Shown first in SupportedEncodings and used when the stored EHLL encoding is not in the
        /// list. RemoveUnusedProperties drops it from the saved string, so an absent value means
        /// this default.
        /// </summary>
        private static readonly string _defaultEhllEncoding = UiPath_Terminal_Activities_Design.DefaultEncoding;
        public event PropertyChangedEventHandler? PropertyChanged;
        public ConnectionData ConnectionData { get; set; }
        public List<TerminalProviderType> SupportedProviders { get; private set; }
        public List<string> SupportedEncodings { get; private set; }

        /// <summary>
        /// One selected mode per terminal type, kept apart from ConnectionData.TerminalModel.
        /// comboMode_SelectionChanged copies the one for the current type into TerminalModel as an
        /// int.
        /// </summary>
        public TerminalModes3270 Modes3270 { get; set; }
        public TerminalModes5250 Modes5250 { get; set; }
        public TerminalModesHP ModesHP { get; set; }
        public TerminalModesWyse ModesWyse { get; set; }
        public TTVtTermId ModesVT { get; set; }

        public bool ProfileSelected
        {
            // False whenever the provider does not allow profiles, even if ConnectionType is
            // Profile, so a disallowed option never shows as selected. ManualSelected and
            // LowLevelSelected follow the same rule with their own flags.
            get => ProfileEnabled && ConnectionData.ConnectionType == ConnectionType.Profile;
            set
            {
                // Only true is acted on. A false assignment leaves ConnectionType unchanged, so
                // the type changes only when another option is set to true.
                if (value)
                {
                    ConnectionData.ConnectionType = ConnectionType.Profile;
                    ConnectionTypeChanged();
                }
            }
        }

        public bool ManualSelected
        {
            get => ManualEnabled && ConnectionType.Address == ConnectionData.ConnectionType;
            set
            {
                if (value)
                {
                    ConnectionData.ConnectionType = ConnectionType.Address;
                    ConnectionTypeChanged();
                }
            }
        }

        public bool LowLevelSelected
        {
            get => LowLevelEnabled && ConnectionType.LowLevel == ConnectionData.ConnectionType;
            set
            {
                if (value)
                {
                    ConnectionData.ConnectionType = ConnectionType.LowLevel;
                    ConnectionTypeChanged();
                }
            }
        }

        /// <summary>
        /// Tests one bit of the provider attribute's AllowedType flags. Each read repeats the
        /// reflection lookup in GetCurrentProviderAttributes.
        /// </summary>
        public bool ProfileEnabled => (GetCurrentProviderAttributes().AllowedType & AllowedConnectionType.Profile) > 0;

        /// <summary>
        /// Constant true, yet it is still re-raised after provider and protocol changes.
        /// </summary>
        public bool EnableSslTlsSupported => true;

        public bool ManualEnabled => (GetCurrentProviderAttributes().AllowedType & AllowedConnectionType.Host) > 0;
        public bool LowLevelEnabled => (GetCurrentProviderAttributes().AllowedType & AllowedConnectionType.LowLevel) > 0;

        public bool AttachToExistingSessionSupported => GetCurrentProviderAttributes().AttachSupported;

        public bool IsInternalProvider => ConnectionData.ProviderType == TerminalProviderType.UiPathNew;

        /// <summary>
        /// An LU name applies only to TELNET with a 3270 or 5250 terminal. For example, a 5250
        /// terminal over any other protocol hides it, and so does a VT terminal over TELNET.
        /// </summary>
        public bool IsLuNameSupported => ConnectionData.ConnectionProtocol == Enums.TTermCommunicationType.TELNET &&
                                         (ConnectionData.TerminalType == TerminalType.Terminal3270 ||
                                          ConnectionData.TerminalType == TerminalType.Terminal5250);

        public bool IsTerminalModeSupported
        {
            // True for exactly the five terminal types that have a mode enum and a mode selector
            // below.
            get => ConnectionData.TerminalType == TerminalType.Terminal3270 ||
                   ConnectionData.TerminalType == TerminalType.Terminal5250 ||
                   ConnectionData.TerminalType == TerminalType.TerminalHP || 
                   ConnectionData.TerminalType == TerminalType.TerminalWYSE ||
                   ConnectionData.TerminalType == TerminalType.TerminalVT;
        }

        public string IsTerminalMode3270Visible 
        { 
            get 
            { 
                // Visible for ibm3270 only, like the other mode selectors for their types.
                if (ConnectionData.TerminalType != TerminalType.Terminal3270) 
                {
                    return HIDDEN;
                }

                return VISIBLE;
            } 
        }

        public string IsTerminalMode5250Visible 
        { 
            get 
            { 
                if (ConnectionData.TerminalType != TerminalType.Terminal5250) 
                {
                    return HIDDEN;
                }

                return VISIBLE;
            } 
        }

        public string IsTerminalModeHPVisible 
        { 
            get 
            { 
                if (ConnectionData.TerminalType != TerminalType.TerminalHP) 
                {
                    return HIDDEN;
                }

                return VISIBLE;
            } 
        }

        public string IsTerminalModeWyseVisible 
        { 
            get 
            { 
                if (ConnectionData.TerminalType != TerminalType.TerminalWYSE) 
                {
                    return HIDDEN;
                }

                return VISIBLE;
            } 
        }

        public string IsTerminalModeVTVisible 
        { 
            get 
            { 
                if (ConnectionData.TerminalType != TerminalType.TerminalVT) 
                {
                    return HIDDEN;
                }

                return VISIBLE;
            } 
        }

        /// <summary>
        /// Null until OK_Click serializes successfully. Cancel_Click never sets it, so callers read
        /// it only after DialogResult is true.
        /// </summary>
        public string? ConnectionString { get; private set; }

        public ConnectionInformation(string? connectionString = null)
        {
            SupportedProviders = new List<TerminalProviderType> { TerminalProviderType.Generic, TerminalProviderType.UiPathNew };
            // Created before deserialization so the catch block still has an object whose
            // ProviderType it can set when Deserialize throws.
            ConnectionData = new ConnectionData();
            Modes3270 = TerminalModes3270.IBM_3270_3278_2;
            Modes5250 = TerminalModes5250.IBM_5250_3477_FC;
            ModesHP = TerminalModesHP.HP_2372A;
            ModesWyse = TerminalModesWyse.WYSE_60_24_80;
            ModesVT = TTVtTermId.VT340;

            if (!string.IsNullOrEmpty(connectionString))
            {
                try
                {
                    ConnectionData = ConnectionStringHelper.Deserialize(connectionString);
                    OnNotifyPropertyChanged(nameof(ConnectionData));

                    // make sure we can handle the provider in any way
                    if (!SupportedProviders.Contains(ConnectionData.ProviderType))
                        throw new NotSupportedException(UiPath_Terminal_Activities_Design.ProviderNotSupportedException);
                }
                catch (Exception ex)
                {
                    // Both branches leave the provider as UiPathNew, so the window always opens
                    // with a supported provider. Unlike the empty-string branch, ConnectionType
                    // and InternalEncoding are not set here.
                    Trace.TraceError("Invalid connection string: {0}", ex.ToString());
                    // The deprecated UiPath provider is not in SupportedProviders, so it always
                    // arrives here through the NotSupportedException. It is switched to UiPathNew
                    // with a warning instead of the generic error.
                    if (ConnectionData.ProviderType == TerminalProviderType.UiPath)
                    {
                        // Warn the user that the provider is deprecated
                        MessageBox.Show(UiPath_Terminal_Activities_Design.InternalProviderDeprecated, UiPath_Terminal_Activities_Design.WarnProvider, MessageBoxButton.OK, MessageBoxImage.Warning);
                        ConnectionData.ProviderType = TerminalProviderType.UiPathNew;
                    }
                    else
                    {
                        MessageBox.Show(UiPath_Terminal_Activities_Design.InvalidConnectionStringException, UiPath_Terminal_Activities_Design.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        ConnectionData.ProviderType = TerminalProviderType.UiPathNew;
                    }
                }
            }
            else
            {
                // A new connection starts as UiPathNew with an address connection.
                // ManualSelected's setter also raises the selection notifications.
                ConnectionData.ProviderType = TerminalProviderType.UiPathNew;
                ManualSelected = true;
                ConnectionData.InternalEncoding = "IBM037"; // Default encoding
            }

            // TerminalModel is stored as a plain int and cast to the enum of the loaded terminal
            // type. The other mode properties keep the defaults set above.
            switch (ConnectionData.TerminalType)
            {
                case TerminalType.Terminal3270:
                    Modes3270 = (TerminalModes3270)ConnectionData.TerminalModel;
                    break;
                case TerminalType.Terminal5250:
                    Modes5250 = (TerminalModes5250)ConnectionData.TerminalModel;
                    break;
                case TerminalType.TerminalHP:
                    ModesHP = (TerminalModesHP)ConnectionData.TerminalModel;
                    break;
                case TerminalType.TerminalWYSE:
                    ModesWyse = (TerminalModesWyse)ConnectionData.TerminalModel;
                    break;
                case TerminalType.TerminalVT:
                    ModesVT = (TTVtTermId)ConnectionData.TerminalModel;
                    break;
            }

            // Registered before listing encodings so that the code pages supplied by
            // CodePagesEncodingProvider are available.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var availableEncodings = new List<EncodingInfo>(Encoding.GetEncodings());
            SupportedEncodings = availableEncodings.Select(encoding => encoding.Name).ToList();
            if (!SupportedEncodings.Contains(CP862))
            {
                SupportedEncodings.Add(CP862);
            }
            // The list is sorted before the stored EHLL encoding is checked, and the default is
            // inserted afterwards so it sits at index 0. It is inserted even if the same name is
            // already in the list. Round trip: a saved default becomes null in
            // RemoveUnusedProperties; on reload, null is not in the list, so it becomes the
            // default again.
            SupportedEncodings.Sort();
            if (!SupportedEncodings.Contains(ConnectionData.EhllEncoding))
            {
                ConnectionData.EhllEncoding = _defaultEhllEncoding;
            }

            SupportedEncodings.Insert(0, _defaultEhllEncoding);

            // Runs after every bound property is ready, so the XAML bindings read the final
            // values.
            InitializeComponent();

            // Each automation name joins the connection-type label with the field label, giving UI
            // Automation a distinct name for each control.
            AutomationProperties.SetName(txtAddress, UiPath_Terminal_Activities_Design.ConnectionType + " " + UiPath_Terminal_Activities_Design.Address);
            AutomationProperties.SetName(txtPort, UiPath_Terminal_Activities_Design.ConnectionType + " " + UiPath_Terminal_Activities_Design.Port);
            AutomationProperties.SetName(cboTerminalType, UiPath_Terminal_Activities_Design.ConnectionType + " " + UiPath_Terminal_Activities_Design.Type);
            AutomationProperties.SetName(comboCommType, UiPath_Terminal_Activities_Design.ConnectionType + " " + UiPath_Terminal_Activities_Design.CommunicationProtocol);
            AutomationProperties.SetName(comboMode3270, UiPath_Terminal_Activities_Design.ConnectionType + " " + UiPath_Terminal_Activities_Design.TerminalMode);
            AutomationProperties.SetName(comboMode5250, UiPath_Terminal_Activities_Design.ConnectionType + " " + UiPath_Terminal_Activities_Design.TerminalMode);
            AutomationProperties.SetName(comboModeVT, UiPath_Terminal_Activities_Design.ConnectionType + " " + UiPath_Terminal_Activities_Design.TerminalMode);
            AutomationProperties.SetName(comboModeHP, UiPath_Terminal_Activities_Design.ConnectionType + " " + UiPath_Terminal_Activities_Design.TerminalMode);
            AutomationProperties.SetName(comboModeWyse, UiPath_Terminal_Activities_Design.ConnectionType + " " + UiPath_Terminal_Activities_Design.TerminalMode);
            AutomationProperties.SetName(comboEncoding, UiPath_Terminal_Activities_Design.ConnectionType + " " + UiPath_Terminal_Activities_Design.InternalEncoding);
            AutomationProperties.SetName(EnableSSLCheckBox, UiPath_Terminal_Activities_Design.ConnectionType + " " + UiPath_Terminal_Activities_Design.EnableSSL);
            AutomationProperties.SetName(txtLuName, UiPath_Terminal_Activities_Design.ConnectionType + " " + UiPath_Terminal_Activities_Design.LuName);
        }

        /// <summary>
        /// All three selections are derived from the one ConnectionType value, so all three must be
        /// refreshed together with ConnectionData.
        /// </summary>
        private void ConnectionTypeChanged()
        {
            OnNotifyPropertyChanged(nameof(ProfileSelected));
            OnNotifyPropertyChanged(nameof(ManualSelected));
            OnNotifyPropertyChanged(nameof(LowLevelSelected));
            OnNotifyPropertyChanged(nameof(ConnectionData));
        }

        private void OnNotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Checks only the fields of the selected connection type, in order. The first missing
        /// value shows a warning, focuses its box and returns with the dialog still open. A port of
        /// 0 counts as missing.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ProfileSelected)
                {
                    if (string.IsNullOrWhiteSpace(ConnectionData.Profile))
                    {
                        MessageBox.Show(UiPath_Terminal_Activities_Design.WarnProfile);
                        txtProfile.Focus();
                        return;
                    }
                }
                else if (ManualSelected)
                {
                    if (string.IsNullOrWhiteSpace(ConnectionData.Host))
                    {
                        MessageBox.Show(UiPath_Terminal_Activities_Design.WarnAddress);
                        txtAddress.Focus();
                        return;
                    }
                    if (ConnectionData.Port == 0)
                    {
                        MessageBox.Show(UiPath_Terminal_Activities_Design.WarnPort);
                        txtPort.Focus();
                        return;
                    }
                }
                else if (LowLevelSelected)
                {
                    if (string.IsNullOrWhiteSpace(ConnectionData.EhllDll))
                    {
                        MessageBox.Show(UiPath_Terminal_Activities_Design.WarnEhllDll);
                        txtEhllDll.Focus();
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(ConnectionData.EhllFunction))
                    {
                        MessageBox.Show(UiPath_Terminal_Activities_Design.WarnEhllFunction);
                        txtEhllFunction.Focus();
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(ConnectionData.EhllSession))
                    {
                        MessageBox.Show(UiPath_Terminal_Activities_Design.WarnEhllSession);
                        txtEhllSession.Focus();
                        return;
                    }
                }

                // If default EHLL Encoding no need to store it in the connection string
                RemoveUnusedProperties();

                // Serialized only after RemoveUnusedProperties, so the string carries no default
                // EHLL encoding and no empty LU name. If serialization throws, the catch shows the
                // message and the dialog stays open.
                ConnectionString = ConnectionStringHelper.Serialize(ConnectionData);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Changes ConnectionData in place rather than a copy, so the nulled values stay on the
        /// bound object after this call.
        /// </summary>
        private void RemoveUnusedProperties()
        {
            if (ConnectionData.EhllEncoding == _defaultEhllEncoding)
            {
                ConnectionData.EhllEncoding = null;
            }
            // The internal encoding is kept only for the UiPathNew provider and removed for every
            // other provider.
            if (ConnectionData.ProviderType != TerminalProviderType.UiPathNew)
            {
                ConnectionData.InternalEncoding = null;
            }
            if (string.IsNullOrWhiteSpace(ConnectionData.LuName))
            {
                ConnectionData.LuName = null;
            }
        }

        /// <summary>
        /// Builds the filter from the provider's profile extensions. For example, an extension
        /// value of "abc, xyz" splits into abc and xyz, which gives "Profile (*.abc,
        /// *.xyz)|*.abc;*.xyz|All|*.*", followed by an all-files entry.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = false;
            string[] extensions = GetProfileExtension().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder filterDescription = new StringBuilder();
            StringBuilder filterExtensions = new StringBuilder();
            foreach (string extension in extensions)
            {
                // Separators are added only before the second and later entries, based on whether
                // anything has been written yet.
                bool isFirst = (filterDescription.Length == 0);
                string pattern = $"*.{extension}";
                if (!isFirst)
                {
                    filterDescription.Append(", ");
                    filterExtensions.Append(';');
                }
                filterDescription.Append(pattern);
                filterExtensions.Append(pattern);
            }
            dialog.Filter = $"{UiPath_Terminal_Activities_Design.FileFilterProfile} ({filterDescription})|{filterExtensions}|{UiPath_Terminal_Activities_Design.FileFilterAll}|*.*";
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (true == dialog.ShowDialog())
            {
                ConnectionData.Profile = dialog.FileName;
                OnNotifyPropertyChanged(nameof(ConnectionData));
            }
        }

        /// <summary>
        /// Runs after a provider change. If the current connection type is not allowed by the new
        /// provider, it switches to the first allowed type in the order Profile, Host, LowLevel and
        /// raises the selection notifications only in that case. It then fixes the attach flags and
        /// refreshes every provider-dependent property.
        /// </summary>
        private void ProviderChanged()
        {
            var info = GetCurrentProviderAttributes();
            if ((ConnectionType.Profile.Equals(ConnectionData.ConnectionType) && ((info.AllowedType & AllowedConnectionType.Profile) == 0)) ||
                (ConnectionType.Address.Equals(ConnectionData.ConnectionType) && ((info.AllowedType & AllowedConnectionType.Host) == 0)) ||
                (ConnectionType.LowLevel.Equals(ConnectionData.ConnectionType) && ((info.AllowedType & AllowedConnectionType.LowLevel) == 0)))
            {
                // Example: a provider that allows only Host, with the current type Profile, ends
                // up with ConnectionType Address.
                if ((info.AllowedType & AllowedConnectionType.Profile) > 0)
                {
                    ConnectionData.ConnectionType = ConnectionType.Profile;
                }
                else if ((info.AllowedType & AllowedConnectionType.Host) > 0)
                {
                    ConnectionData.ConnectionType = ConnectionType.Address;
                }
                else if ((info.AllowedType & AllowedConnectionType.LowLevel) > 0)
                {
                    ConnectionData.ConnectionType = ConnectionType.LowLevel;
                }

                ConnectionTypeChanged();
            }

            // Attach to existing session
            if (info.AttachSupported)
            {
                //if not terminal will show the terminal with the attached session
                if (ConnectionData.AttachExisting)
                {
                    //attach to existing session should mean "show the terminal"
                    ConnectionData.ShowTerminal = true;
                }
            }
            else
            {
                // Cleared so that an option the provider cannot honour is not serialized.
                ConnectionData.AttachExisting = false;
            }

            OnNotifyPropertyChanged(nameof(ConnectionData));
            OnNotifyPropertyChanged(nameof(ProfileEnabled));
            OnNotifyPropertyChanged(nameof(ManualEnabled));
            OnNotifyPropertyChanged(nameof(LowLevelEnabled));
            OnNotifyPropertyChanged(nameof(AttachToExistingSessionSupported));
            OnNotifyPropertyChanged(nameof(IsInternalProvider));
            OnNotifyPropertyChanged(nameof(EnableSslTlsSupported));
            OnNotifyPropertyChanged(nameof(IsLuNameSupported));
            OnNotifyPropertyChanged(nameof(IsTerminalModeSupported));
            OnNotifyPropertyChanged(nameof(IsTerminalMode3270Visible));
            OnNotifyPropertyChanged(nameof(IsTerminalMode5250Visible));
            OnNotifyPropertyChanged(nameof(IsTerminalModeHPVisible));
            OnNotifyPropertyChanged(nameof(IsTerminalModeWyseVisible));
            OnNotifyPropertyChanged(nameof(IsTerminalModeVTVisible));
        }

        private void cboTerminalType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Does nothing until the window has loaded, so setting the initial selection of a
            // loaded connection does not overwrite its stored encoding and model with these
            // defaults.
            if (!IsLoaded) return;

            // Reads the terminal type already written to ConnectionData. It resets the internal
            // encoding and model to that type's defaults: IBM037 for 3270 and 5250, ASCII
            // otherwise.
            switch (ConnectionData.TerminalType)
            {
                case TerminalType.Terminal3270:
                    ConnectionData.InternalEncoding = "IBM037"; // default encoding
                    ConnectionData.TerminalModel = (int)TerminalModes3270.IBM_3270_3278_2;
                    Modes3270 = TerminalModes3270.IBM_3270_3278_2;
                    OnNotifyPropertyChanged(nameof(Modes3270));
                    break;
                case TerminalType.Terminal5250:
                    ConnectionData.InternalEncoding = "IBM037"; // default encoding
                    ConnectionData.TerminalModel = (int)TerminalModes5250.IBM_5250_3477_FC;
                    Modes5250 = TerminalModes5250.IBM_5250_3477_FC;
                    OnNotifyPropertyChanged(nameof(Modes5250));
                    break;
                case TerminalType.TerminalHP:
                    ConnectionData.InternalEncoding = "ASCII";
                    ConnectionData.TerminalModel = (int)TerminalModesHP.HP_2372A;
                    ModesHP = TerminalModesHP.HP_2372A;
                    OnNotifyPropertyChanged(nameof(ModesHP));
                    break;
                case TerminalType.TerminalWYSE:
                    ConnectionData.InternalEncoding = "ASCII";
                    ConnectionData.TerminalModel = (int)TerminalModesWyse.WYSE_60_24_80;
                    ModesWyse = TerminalModesWyse.WYSE_60_24_80;
                    OnNotifyPropertyChanged(nameof(ModesWyse));
                    break;
                case TerminalType.TerminalVT:
                    ConnectionData.InternalEncoding = "ASCII";
                    ConnectionData.TerminalModel = (int)TTVtTermId.VT340;
                    ModesVT = TTVtTermId.VT340;
                    OnNotifyPropertyChanged(nameof(ModesVT));
                    break;
                default:
                    ConnectionData.InternalEncoding = "ASCII";
                    // Only this branch clears the LU name; the HP, WYSE and VT branches leave it
                    // as it is.
                    ConnectionData.LuName = null;
                    break;
            }
            OnNotifyPropertyChanged(nameof(ConnectionData));
            OnNotifyPropertyChanged(nameof(IsLuNameSupported));
            OnNotifyPropertyChanged(nameof(IsTerminalModeSupported));
            OnNotifyPropertyChanged(nameof(IsTerminalMode3270Visible));
            OnNotifyPropertyChanged(nameof(IsTerminalMode5250Visible));
            OnNotifyPropertyChanged(nameof(IsTerminalModeHPVisible));
            OnNotifyPropertyChanged(nameof(IsTerminalModeWyseVisible));
            OnNotifyPropertyChanged(nameof(IsTerminalModeVTVisible));
        }

        /// <summary>
        /// UiPathNew always resets the internal encoding to IBM037, whatever the terminal type. The
        /// connection-type and attach adjustments follow in ProviderChanged.
        /// </summary>
        private void comboProvider_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;

            if (ConnectionData.ProviderType == TerminalProviderType.UiPathNew)
            {
                ConnectionData.InternalEncoding = "IBM037"; // default encoding
            }
            OnNotifyPropertyChanged(nameof(ConnectionData));
            ProviderChanged();
        }

        /// <summary>
        /// Only re-raises notifications. The protocol affects IsLuNameSupported, and the rest are
        /// refreshed along with it.
        /// </summary>
        private void comboProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;

            OnNotifyPropertyChanged(nameof(EnableSslTlsSupported));
            OnNotifyPropertyChanged(nameof(ConnectionData));
            OnNotifyPropertyChanged(nameof(IsLuNameSupported));
            OnNotifyPropertyChanged(nameof(IsTerminalModeSupported));
            OnNotifyPropertyChanged(nameof(IsTerminalMode3270Visible));
            OnNotifyPropertyChanged(nameof(IsTerminalMode5250Visible));
            OnNotifyPropertyChanged(nameof(IsTerminalModeHPVisible));
            OnNotifyPropertyChanged(nameof(IsTerminalModeWyseVisible));
            OnNotifyPropertyChanged(nameof(IsTerminalModeVTVisible));
        }

        /// <summary>
        /// Unlike the other selection handlers, this one has no IsLoaded check. It copies the mode
        /// of the current terminal type into TerminalModel, and other terminal types leave
        /// TerminalModel unchanged.
        /// </summary>
        private void comboMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (ConnectionData.TerminalType)
            {
                case TerminalType.Terminal3270:
                    ConnectionData.TerminalModel = (int)Modes3270;
                    break;

                case TerminalType.Terminal5250:
                    ConnectionData.TerminalModel = (int)Modes5250;
                    break;

                case TerminalType.TerminalHP:
                    ConnectionData.TerminalModel = (int)ModesHP;
                    break;

                case TerminalType.TerminalWYSE:
                    ConnectionData.TerminalModel = (int)ModesWyse;
                    break;

                case TerminalType.TerminalVT:
                    ConnectionData.TerminalModel = (int)ModesVT;
                    break;
            }
        }

        private string GetProfileExtension()
        {
            // An enum value's ToString gives its member name, so GetField finds the matching
            // member and its attributes. An undefined value gives a number, and no field is found.
            FieldInfo? field = ConnectionData.ProviderType.GetType().GetField(ConnectionData.ProviderType.ToString());
            if (field != null)
            {
                // The extension is returned only when the provider also allows the Profile
                // connection type; otherwise the result is null.
                var attributes = (TerminalInfoAttribute[])field.GetCustomAttributes(typeof(TerminalInfoAttribute), false);
                if (attributes == null || attributes.Length == 0)
                    return null;

                if ((attributes[0].AllowedType & AllowedConnectionType.Profile) == 0)
                    return null;

                return attributes[0].ProfileFileExtension;
            }

            return null;
        }

        /// <summary>
        /// Uses the same lookup as GetProfileExtension and returns the first TerminalInfoAttribute,
        /// or null when there is no field or attribute. Every Enabled and Supported property reads
        /// through it.
        /// </summary>
        private TerminalInfoAttribute GetCurrentProviderAttributes()
        {
            FieldInfo? field = ConnectionData.ProviderType.GetType().GetField(ConnectionData.ProviderType.ToString());
            if (field != null)
            {
                var attributes = (TerminalInfoAttribute[])field.GetCustomAttributes(typeof(TerminalInfoAttribute), false);
                if (attributes == null || attributes.Length == 0)
                    return null;

                return attributes[0];
            }

            return null;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves ConnectionString unset, so the caller keeps its previous connection.
            DialogResult = false;
            Close();
        }

        private void btnBrowseEhll_Click(object sender, RoutedEventArgs e)
        {
            // Starts in the 32-bit Program Files folder and lists DLLs first, with all files as
            // the second filter.
            OpenFileDialog dialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = UiPath_Terminal_Activities_Design.FileFilterDll + "|*.dll|" + UiPath_Terminal_Activities_Design.FileFilterAll + "|*.*",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)
            };
            if (true == dialog.ShowDialog())
            {
                ConnectionData.EhllDll = dialog.FileName;
                OnNotifyPropertyChanged(nameof(ConnectionData));
            }
        }

        private void btnViewEncodings_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the operating system open the URL with its default handler
            // instead of starting it as an executable.
            Process.Start(new ProcessStartInfo(UiPath_Terminal_Activities_Design.EncodingListUrl) { UseShellExecute = true });
        }
        /// <summary>
        /// Same rule as in ProviderChanged: attaching to an existing session turns ShowTerminal on.
        /// Unchecking does not turn it off again.
        /// </summary>
        private void AttachToExistingSessionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (ConnectionData.AttachExisting)
            {
                //attach to existing session should mean "show the terminal"
                ConnectionData.ShowTerminal = true;
                OnNotifyPropertyChanged(nameof(ConnectionData));
            }
        }
    }
}
