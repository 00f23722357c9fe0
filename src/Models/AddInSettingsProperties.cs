/*
 * Builds the add-in's settings object from a JSON string in two passes: the first copies keys
 * whose names match properties, and the second reads the same JSON as a dynamic token for keys
 * that cannot map by name, the IP range list and language-specific texts. The query URL and API
 * key come from constructor arguments or, when those are empty, from the static AddInSettings, and
 * are set before the JSON is applied. Texts and severities missing from the JSON fall back to
 * built-in literals or fixed severity words. The result can optionally be saved through
 * SaveSettingsToJsonFile.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using static OutlookAddIn_VSTO.Literals.Literals;

namespace OutlookAddIn_VSTO.Models
{
    public partial class AddInSettingsProperties
    {
        /// <summary>
        /// Static so the property initializers below can use it; the default task pane HTML paths
        /// resolve to files beside the loaded add-in assembly.
        /// </summary>
        private static readonly string assemblyFolder = System.IO.Path.GetDirectoryName(typeof(AddInSettingsProperties).Assembly.Location);

        public string DorvoVikQueryURL { get; set; } = "";
        public string DorvoVikAPIKey { get; set; } = "";
        /// <summary>
        /// The default is an absolute path in the assembly folder; a JSON key with the same name
        /// replaces it during PopulateObject.
        /// </summary>
        public string AnalyserTaskPaneHtmlUri { get; set; } = System.IO.Path.Combine(assemblyFolder, "AnalyzerTaskPane.html");
        public string SummaryTaskPaneHtmlUri { get; set; } = System.IO.Path.Combine(assemblyFolder, "SummaryTaskPane.html");

        public string displayName { get; set; } = "";
        public string agentDisplayName { get; set; } = "";
        public string agentButtonTitle { get; set; } = "";
        public string forwarEmail { get; set; } = "";
        public string subjectPrefix { get; set; } = "";
        public string afterReportMessage { get; set; } = "";
        public string trackingKeepaliveTime { get; set; } = "";
        public bool reporting { get; set; } = false;
        public bool checkArchivedEmails { get; set; } = false;
        public bool isAddinDisabled { get; set; } = false;
        public int first_time_seen { get; set; } = 90;
        public int clientDeletePeriod { get; set; } = 3;

        public string summaryEmailNotAnalyzed { get; set; } = "";
        public string summarySuspiciousAttachments { get; set; } = "";
        public string summarySuspiciousAttachmentsSeverity { get; set; } = "";
        public string summarySuspiciousLinks { get; set; } = "";
        public string summarySuspiciousLinksSeverity { get; set; } = "";
        public string summaryKnownSender { get; set; } = "";
        public string summaryKnownSenderSeverity { get; set; } = "";
        public string summaryAttachmentAnalysisError { get; set; } = "";
        public string summaryAttachmentAnalysisErrorSeverity { get; set; } = "";
        public string summaryFirstSeenWithLinkOrAttachment { get; set; } = "";
        public string summaryFirstSeenWithLinkOrAttachmentSeverity { get; set; } = "";
        public string summaryFirstSeenNoLinkOrAttachment { get; set; } = "";
        public string summaryFirstSeenNoLinkOrAttachmentSeverity { get; set; } = "";
        public string summaryEmailWithURL { get; set; } = "";
        public string summaryEmailWithURLSeverity { get; set; } = "";
        public string summaryLastMessage { get; set; } = "";
        public string summaryLastMessageSeverity { get; set; } = "";

        public List<string> deleteCategories { get; set; } = new List<string>();
        public List<string> notifyCategories { get; set; } = new List<string>();
        public List<string> exceptBodyDomains { get; set; } = new List<string>();
        public List<string> suspicious_words { get; set; } = new List<string>();
        public List<string> suspicious_commands { get; set; } = new List<string>();
        public List<string> suspicious_attachments { get; set; } = new List<string>();
        public List<string> suspicious_domains_by_extension { get; set; } = new List<string>();
        public List<string> suspicious_sender_domain_by_extension { get; set; } = new List<string>();
        public List<string> suspicious_character_in_domain { get; set; } = new List<string>();
        public List<string> suspicious_character_in_from_to { get; set; } = new List<string>();
        /// <summary>
        /// Filled only from the JSON key ip_out_of_range, whose name differs from this property, so
        /// each entry is wrapped in an IpListType by the constructor.
        /// </summary>
        public List<IpListType> ipOutOfRange { get; set; } = new List<IpListType>();

        /// <summary>
        /// Leaves every property at its initializer value; unlike the other constructor, nothing is
        /// copied from AddInSettings.
        /// </summary>
        public AddInSettingsProperties()
        {
        }

        /// <summary>
        /// Any exception other than a dynamic binding error is logged and rethrown, so a caller
        /// passing malformed JSON gets the failure rather than a half-filled object.
        /// </summary>
        public AddInSettingsProperties(string settingsAsJson, string queryURL = "", string APIKey = "", bool saveToJsonFile = false)
        {
            try
            {
                // Set before PopulateObject, so a JSON key named DorvoVikQueryURL or
                // DorvoVikAPIKey would override both the argument and the AddInSettings fallback.
                DorvoVikQueryURL = string.IsNullOrEmpty(queryURL) ? AddInSettings.DorvoVikQueryURL : queryURL;
                DorvoVikAPIKey = string.IsNullOrEmpty(APIKey) ? AddInSettings.DorvoVikAPIKey : APIKey;
                JsonConvert.PopulateObject(settingsAsJson, this);

                try
                {
                    // Parsed as dynamic so keys can be looked up by computed names; a missing key
                    // reads as null, which the checks below rely on.
                    dynamic data = JToken.Parse(settingsAsJson);

                    // Handles properties whose names contain "_S", whose JSON keys cannot be
                    // written as C# names: a property named a_Sb is read from the key "a!b". The
                    // match is case-sensitive and the value is converted to the property's type.
                    foreach (PropertyInfo prop in this.GetType().GetProperties())
                        if (prop.Name.Contains("_S") && data[prop.Name.Replace("_S", "!")] != null)
                            prop.SetValue(this, Convert.ChangeType(data[prop.Name.Replace("_S", "!")], prop.PropertyType), null);

                    // Entries are appended, so the list holds exactly the JSON items only because
                    // it starts empty on a new instance.
                    if (data.ip_out_of_range != null)
                    {
                        for (int i = 0; i < data.ip_out_of_range.Count; i++)
                            ipOutOfRange.Add(new IpListType(data.ip_out_of_range[i]));
                    }

                    // Produces the suffix for localized keys: for culture en-US it is empty and
                    // the key stays summaryLastMessage; for fr-FR it is ".fr" and the key becomes
                    // summaryLastMessage.fr.
                    string lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "en" ? "" : $".{Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName}";

                    // A key that is absent or empty falls back to the built-in literal. For a
                    // non-English culture only the suffixed key is consulted, so a value loaded
                    // from the unsuffixed key by PopulateObject is replaced by the literal.
                    summaryEmailNotAnalyzed = data[$"summaryEmailNotAnalyzed{lang}"] != null && data[$"summaryEmailNotAnalyzed{lang}"] != "" ? data[$"summaryEmailNotAnalyzed{lang}"].Value : Literals.Literals.summaryEmailNotAnalyzed;

                    summarySuspiciousAttachments = data[$"summarySuspiciousAttachments{lang}"] != null && data[$"summarySuspiciousAttachments{lang}"] != "" ? data[$"summarySuspiciousAttachments{lang}"].Value : Literals.Literals.summarySuspiciousAttachments;

                    summarySuspiciousLinks = data[$"summarySuspiciousLinks{lang}"] != null && data[$"summarySuspiciousLinks{lang}"] != "" ? data[$"summarySuspiciousLinks{lang}"].Value : Literals.Literals.summarySuspiciousLinks;

                    summaryKnownSender = data[$"summaryKnownSender{lang}"] != null && data[$"summaryKnownSender{lang}"] != "" ? data[$"summaryKnownSender{lang}"].Value : Literals.Literals.summaryKnownSender;

                    summaryAttachmentAnalysisError = data[$"summaryAttachmentAnalysisError{lang}"] != null && data[$"summaryAttachmentAnalysisError{lang}"] != "" ? data[$"summaryAttachmentAnalysisError{lang}"].Value : Literals.Literals.summaryAttachmentAnalysisError;
                    
                    summaryFirstSeenWithLinkOrAttachment = data[$"summaryFirstSeenWithLinkOrAttachment{lang}"] != null && data[$"summaryFirstSeenWithLinkOrAttachment{lang}"] != "" ? data[$"summaryFirstSeenWithLinkOrAttachment{lang}"].Value : Literals.Literals.summaryFirstSeenWithLinkOrAttachment;
                    
                    summaryFirstSeenNoLinkOrAttachment = data[$"summaryFirstSeenNoLinkOrAttachment{lang}"] != null && data[$"summaryFirstSeenNoLinkOrAttachment{lang}"] != "" ? data[$"summaryFirstSeenNoLinkOrAttachment{lang}"].Value : Literals.Literals.summaryFirstSeenNoLinkOrAttachment;
                    
                    summaryEmailWithURL = data[$"summaryEmailWithURL{lang}"] != null && data[$"summaryEmailWithURL{lang}"] != "" ? data[$"summaryEmailWithURL{lang}"].Value : Literals.Literals.summaryEmailWithURL;
                    
                    summaryLastMessage = data[$"summaryLastMessage{lang}"] != null && data[$"summaryLastMessage{lang}"] != "" ? data[$"summaryLastMessage{lang}"].Value : Literals.Literals.summaryLastMessage;
                    
                    // The agent name and button title fall back to the analyze button group name
                    // and label literals rather than literals of their own name.
                    agentDisplayName = data[$"agentDisplayName{lang}"] != null && data[$"agentDisplayName{lang}"] != "" ? data[$"agentDisplayName{lang}"].Value : Literals.Literals.analyzeButtonGroupName;
                    
                    agentButtonTitle = data[$"agentButtonTitle{lang}"] != null && data[$"agentButtonTitle{lang}"] != "" ? data[$"agentButtonTitle{lang}"].Value : Literals.Literals.analyzeButtonLabel;

                    // Adding default values for severities in case they have not been populated from the query
                    summaryKnownSenderSeverity = string.IsNullOrEmpty(summaryKnownSenderSeverity) ? "success" : summaryKnownSenderSeverity;
                    // Severities are read only through PopulateObject under their plain names,
                    // with no language suffix; these defaults apply only when the JSON left them
                    // empty.
                    summarySuspiciousAttachmentsSeverity = string.IsNullOrEmpty(summarySuspiciousAttachmentsSeverity) ? "danger" : summarySuspiciousAttachmentsSeverity;
                    summarySuspiciousLinksSeverity = string.IsNullOrEmpty(summarySuspiciousLinksSeverity) ? "danger" : summarySuspiciousLinksSeverity;
                    summaryAttachmentAnalysisErrorSeverity = string.IsNullOrEmpty(summaryAttachmentAnalysisErrorSeverity) ? "warning" : summaryAttachmentAnalysisErrorSeverity;
                    summaryFirstSeenWithLinkOrAttachmentSeverity = string.IsNullOrEmpty(summaryFirstSeenWithLinkOrAttachmentSeverity) ? "warning" : summaryFirstSeenWithLinkOrAttachmentSeverity;
                    summaryFirstSeenNoLinkOrAttachmentSeverity = string.IsNullOrEmpty(summaryFirstSeenNoLinkOrAttachmentSeverity) ? "success" : summaryFirstSeenNoLinkOrAttachmentSeverity;
                    summaryEmailWithURLSeverity = string.IsNullOrEmpty(summaryEmailWithURLSeverity) ? "warning" : summaryEmailWithURLSeverity;
                    summaryLastMessageSeverity = string.IsNullOrEmpty(summaryLastMessageSeverity) ? "success" : summaryLastMessageSeverity;
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException ex)
                {
                    // Logging without rethrowing keeps the values already assigned, but any later
                    // step in the block is skipped, including the severity defaults, before the
                    // save below still runs.
                    Globals.ThisAddIn.Logger.Error($"AddInSettingsProperties.AddInSettingsProperties Function - RuntimeBinderException Exception: {ex.Message}{(ex.InnerException != null ? $" - Inner Exception: {ex.InnerException.Message}" : "")}");
                }

                // Runs only after both JSON passes have finished, so the save happens once all
                // properties are set.
                if (saveToJsonFile)
                    SaveSettingsToJsonFile();
            }
            catch (Exception ex)
            {
                // Rethrown after logging so the caller can handle the failure.
                Globals.ThisAddIn.Logger.Error($"AddInSettingsProperties.AddInSettingsProperties Function - Exception: {ex.Message}{(ex.InnerException != null ? $" - Inner Exception: {ex.InnerException.Message}" : "")}");
                throw;
            }
        }
    }
}
