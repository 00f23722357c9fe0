namespace OutlookAddIn_VSTO.Models
{
    /// <summary>
    /// The settings in force: those the service gave, the runtime choice of the detailed pane and
    /// the service's address and key from the user settings.
    /// </summary>
    public static class AddInSettings
    {
        private static AddInSettingsProperties settings = new AddInSettingsProperties();

        public static AddInSettingsProperties Settings
        {
            get { return settings; }
            set { settings = value ?? new AddInSettingsProperties(); }
        }

        public static bool ShowDetailedAnalysisPane { get; set; } = false;

        public static string DorvoVikQueryURL
        {
            get { return Properties.Settings.Default.DNSCyteQueryURL; }
            set { Properties.Settings.Default.DNSCyteQueryURL = value; }
        }

        public static string DorvoVikAPIKey
        {
            get { return Properties.Settings.Default.DNSCyteAPIKey; }
            set { Properties.Settings.Default.DNSCyteAPIKey = value; }
        }
    }
}
