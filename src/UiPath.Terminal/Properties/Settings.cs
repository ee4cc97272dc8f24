/*
 * Holds the generated application-scoped settings for the two WCF timeouts, read through one
 * shared synchronized instance. Each property reads its value from the settings store by name, and
 * the default-value attribute supplies the value when configuration gives none.
 */
namespace UiPath.Terminal.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.8" +
        ".0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// ApplicationSettingsBase.Synchronized wraps the instance so that property reads through
        /// Default are thread-safe, and every caller shares this one object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The default "00:10:00" parses to a TimeSpan of ten minutes; being application-scoped,
        /// the property has no setter.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:10:00")]
        public global::System.TimeSpan WCFSendTimeout {
            get {
                return ((global::System.TimeSpan)(this["WCFSendTimeout"]));
            }
        }
        
        /// <summary>
        /// The default "01:00:00" parses to one hour; the cast fails if the stored value is not a
        /// TimeSpan.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01:00:00")]
        public global::System.TimeSpan WCFReceiveTimeout {
            get {
                return ((global::System.TimeSpan)(this["WCFReceiveTimeout"]));
            }
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
    }
}
