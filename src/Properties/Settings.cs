using System.Configuration;

namespace OutlookAddIn_VSTO.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
            this.SettingsLoaded += Settings_SettingsLoaded;
        }

        /// <summary>
        /// Mono's settings provider hands back the defaults instead of the values in the add-in's
        /// config file (which the installer writes), so a setting still at its default takes the
        /// file's value.
        /// </summary>
        private void Settings_SettingsLoaded(object sender, SettingsLoadedEventArgs e)
        {
            if (!(ConfigurationManager.GetSection("userSettings/OutlookAddIn_VSTO.Properties.Settings") is ClientSettingsSection section))
                return;
            foreach (SettingsProperty property in Properties)
            {
                SettingElement element = section.Settings.Get(property.Name);
                if (element != null && Equals(this[property.Name], property.DefaultValue))
                    this[property.Name] = element.Value.ValueXml.InnerText;
            }
        }
    }
}
