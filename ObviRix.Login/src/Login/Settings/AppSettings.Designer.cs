namespace ObviRix.Login.Settings {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class AppSettings : global::System.Configuration.ApplicationSettingsBase {
        
        internal static AppSettings Instance = ((AppSettings)(global::System.Configuration.SettingsBase.Synchronized(new AppSettings())));
        
        public static AppSettings Default {
            get {
                return Instance;
            }
        }
    }
}
