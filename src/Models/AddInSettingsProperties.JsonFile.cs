/*
 * Stores the add-in's settings as a settings.json file under the common application-data settings
 * path, with boolean flags that carry their own defaults. Loading reads the whole file, builds a
 * new instance from its text, sets the task pane display name and marks settings as loaded. If the
 * file is missing or anything throws, loading hands back the current instance. Saving serializes
 * this instance as indented JSON, skips null properties and overwrites the file, but only while
 * the selected item has not changed.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using OutlookAddIn_VSTO.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;

namespace OutlookAddIn_VSTO.Models
{
    public partial class AddInSettingsProperties
    {
        /// <summary>
        /// The initializers set every flag to false except reportEmailsWithSuspiciousContext, which
        /// starts true. Each flag is a public get/set property, so JsonConvert writes it on save.
        /// </summary>
        public bool deleteEmailsBasedOnCategories { get; set; } = false;
        public bool reportEmailsWithScriptInAttachment { get; set; } = false;
        public bool reportEmailsWithSuspiciousContext { get; set; } = true;
        public bool autoApproveSafeSender { get; set; } = false;
        public bool checkOutlookSafeSenders { get; set; } = false;
        public bool disableArchivedEmailsAttachmentsAnalysis { get; set; } = false;
        public bool disableSafeSendersAttachmentsAnalysis { get; set; } = false;
        public bool hideLinksSection { get; set; } = false;
        public bool hideDetailedAnalysisPane { get; set; } = false;
        public bool reportURLShortenersInFirstEmail_S { get; set; } = false;
        public bool reportCategoriesInFirstEmail_S { get; set; } = false;
        public bool link_mismatch_S { get; set; } = false;
        public bool suspicious_words_in_mail_S { get; set; } = false;
        public bool links_in_pictures_S { get; set; } = false;
        public bool first_time_seen_S { get; set; } = false;
        public bool link_number_in_attachment_S { get; set; } = false;
        public bool dkim_fail_S { get; set; } = false;
        public bool dmarc_fail_S { get; set; } = false;
        public bool ip_out_of_range_S { get; set; } = false;
        public bool suspicious_domains_by_extension_S { get; set; } = false;
        public bool suspicious_attachments_S { get; set; } = false;
        public bool suspicious_sender_domain_by_extension_S { get; set; } = false;
        public bool suspicious_domains_by_category_S { get; set; } = false;
        public bool malicious_domains_by_category_S { get; set; } = false;
        public bool suspicious_domain_age_result_from_vt_S { get; set; } = false;
        public bool suspicious_ip_result_from_vt_S { get; set; } = false;
        public bool suspicious_hash_result_from_vt_S { get; set; } = false;
        public bool suspicious_link_result_from_vt_S { get; set; } = false;
        public bool suspicious_domain_result_from_vt_S { get; set; } = false;
        public bool risky_category_in_first_email_S { get; set; } = false;
        public bool form_or_shortener_in_first_email_S { get; set; } = false;
        public bool macro_analysis_S { get; set; } = false;
        public bool reported_by_user_S { get; set; } = false;
        public bool reported_by_addin_S { get; set; } = false;

        public AddInSettingsProperties GetSettingsFromJsonFile()
        {
            try
            {
                // Both load and save use this same folder and file name, so a file that was saved
                // is the one that gets loaded.
                string path = Path.Combine(Globals.ThisAddIn.CommonAppDataSettingsPath, "settings.json");

                // If the file is missing, control falls through to return this, and
                // AreSettingsLoaded is left as it was.
                if (File.Exists(path))
                {
                    string text = "";
                    // The reader is disposed before the text is used, so the file is closed before
                    // parsing or logging starts.
                    using (StreamReader file = new StreamReader(path))
                    {
                        text = file.ReadToEnd();
                    }
                    OutlookHelperFunctions.CreateDetailLogs("AddInSettingsProperties.GetSettingsFromJsonFile -> Addin settings are taken from json file as: " + text);
                    // The four-argument constructor receives the raw file text, so any parsing or
                    // validation happens there.
                    AddInSettingsProperties addInSettings = new AddInSettingsProperties(text, "", "", false);
                    // The name is read from AddInSettings.Settings.agentDisplayName rather than
                    // from the new instance. An empty value falls back to the default literal.
                    Globals.ThisAddIn.TaskPanesDisplayName = AddInSettings.Settings.agentDisplayName != "" ? AddInSettings.Settings.agentDisplayName : Literals.Literals.taskPaneDisplayName;
                    Globals.ThisAddIn.Logger.Info("AddInSettingsProperties.GetSettingsFromJsonFile -> Add-in settings are loaded successfully.");
                    // This line runs only after construction and logging succeed. An exception in
                    // any earlier step skips it and leaves the flag unchanged.
                    Globals.ThisAddIn.AreSettingsLoaded = true;
                    return addInSettings;
                }
            }
            catch (Exception exception)
            {
                Globals.ThisAddIn.Logger.Error("AddInSettingsProperties.SaveSettingsToJsonFile Function - Exception: " + exception.Message + ((exception.InnerException != null) ? (" - Inner Exception: " + exception.InnerException.Message) : ""));
            }
            // The same instance is returned both when the file is missing and after a caught
            // exception, so callers always get a non-null object.
            return this;
        }

        public void SaveSettingsToJsonFile()
        {
            try
            {
                // Saving is skipped whenever IsSelectedItemChanged returns true. In that case only
                // a detail log is written.
                if (!Globals.ThisAddIn.IsSelectedItemChanged())
                {
                    OutlookHelperFunctions.CreateDetailLogs("AddInSettingsProperties.SaveSettingsToJsonFile -> Current settings are saving to json file...");
                    // NullValueHandling.Ignore leaves out null properties. The bool flags can
                    // never be null, so every flag is always written.
                    string jsonString = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                    // CreateDirectory does nothing if the folder already exists. On a first run it
                    // makes sure WriteAllText has a folder to write into.
                    Directory.CreateDirectory(Globals.ThisAddIn.CommonAppDataSettingsPath);
                    // WriteAllText replaces the whole file rather than merging with what was there
                    // before.
                    File.WriteAllText(Path.Combine(Globals.ThisAddIn.CommonAppDataSettingsPath, "settings.json"), jsonString);
                    OutlookHelperFunctions.CreateDetailLogs("AddInSettingsProperties.SaveSettingsToJsonFile -> Current settings are saved to json file.");
                }
                else
                {
                    OutlookHelperFunctions.CreateDetailLogs("AddInSettingsProperties.SaveSettingsToJsonFile -> (SaveAnalysisToJsonFile) selected item changed while analysis.");
                }
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown, so a caller cannot tell whether the
                // save succeeded.
                Globals.ThisAddIn.Logger.Error("AddInSettingsProperties.SaveSettingsToJsonFile Function - Exception: " + exception.Message + ((exception.InnerException != null) ? (" - Inner Exception: " + exception.InnerException.Message) : ""));
            }
        }
    }
}
