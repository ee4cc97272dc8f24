using System.Configuration;

namespace UiPath.Terminal.AttachmateExtra.Properties {
    
    /// <summary>
    /// Settings implementation class
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.8.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Settings instance
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
