namespace OutlookAddIn_VSTO.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://query.example.invalid/")]
        public string DNSCyteQueryURL
        {
            get { return ((string)(this["DNSCyteQueryURL"])); }
            set { this["DNSCyteQueryURL"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("none")]
        public string DNSCyteAPIKey
        {
            get { return ((string)(this["DNSCyteAPIKey"])); }
            set { this["DNSCyteAPIKey"] = value; }
        }
    }
}
